/*
 * A DataTemplate subtype with no added behaviour; both constructors pass straight through to the
 * base.
 */
using System;
using Xamarin.Forms;

namespace NodeV2.Services
{
    public class ListItemDataTemplate : DataTemplate
    {
        public ListItemDataTemplate() : base()
        {
        }

        public ListItemDataTemplate(Type type) : base(type)
        {
        }
    }
}
