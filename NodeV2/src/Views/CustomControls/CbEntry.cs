/*
 * An Entry that announces key presses. When CurrentKeyPressed is assigned, the new value is stored
 * and KeyPressed is raised.
 */
using System;

using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
	public class CbEntry : Entry
	{
		private KeyType _currentKeyPressed;

		public CbEntry()
		{
		}

		public KeyType CurrentKeyPressed {
			get => _currentKeyPressed;
			set 
			{
				_currentKeyPressed = value;
				// The event fires on every assignment, even when the value does not change.
				KeyPressed?.Invoke(this, new KeyPressedEventArgs { KeyType = _currentKeyPressed });
			}
		}

		/// <summary>
		/// Because it starts with an empty handler, the event is never null unless someone assigns
		/// it.
		/// </summary>
		public event EventHandler<KeyPressedEventArgs> KeyPressed = (sender, args) => { };
	}

	public class KeyPressedEventArgs : EventArgs
	{
		public KeyType KeyType { get; set; }
	}
}
