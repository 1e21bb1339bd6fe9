// Stand-in for the PropertyTools package (namespace PropertyTools.DataAnnotations), which the
// registry does not serve: only what AuroraLight's configs use.
using System;

namespace PropertyTools.DataAnnotations
{
    public enum SelectorStyle
    {
        ComboBox,
    }

    /// <summary>
    /// Asks a property grid to show the property with the given selector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SelectorStyleAttribute : Attribute
    {
        public SelectorStyleAttribute(SelectorStyle selectorStyle)
        {
            SelectorStyle = selectorStyle;
        }

        public SelectorStyle SelectorStyle { get; }
    }
}
