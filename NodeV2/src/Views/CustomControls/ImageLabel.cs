/*
 * A Label holding a bindable ImagePath; every change of the stored value raises the static
 * ImagePathChanged event with the label as sender and the old and new paths, so handlers tell
 * labels apart by sender.
 */
using System;

using Xamarin.Forms;

namespace NodeV2.Views.CustomControls
{
   public class ImageLabel : Label
   {
       public static readonly BindableProperty ImagePathProperty = BindableProperty.Create("ImagePath", typeof(string), typeof(ImageLabel), string.Empty,BindingMode.OneWay, propertyChanged: OnImagePathChanged);

       private static void OnImagePathChanged(BindableObject bindable, object oldvalue, object newvalue)
       {
           var oldStringValue = (string)oldvalue;
           var newStringValue = (string)newvalue;
           var opject = bindable as ImageLabel;
           ImagePathChanged.Invoke(opject, new TextChangedEventArgs(oldStringValue, newStringValue));
       }

       public static event EventHandler<TextChangedEventArgs> ImagePathChanged = delegate { };

       public string ImagePath
       {
           get
           {
               return (string)GetValue(ImagePathProperty);

           }
           set
           {
               // Text is copied only through this setter; a value applied by a binding raises
               // ImagePathChanged but leaves Text unchanged.
               SetValue(ImagePathProperty, value);
               Text = value;
           }

       }
   }
}
