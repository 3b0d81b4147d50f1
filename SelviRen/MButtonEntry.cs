/*
 * Holds one button's display data: its name, button code, margin and horizontal alignment.
 */
using System.Windows;

namespace SelviRen
{
    public class MButtonEntry
    {
        public string Name;
        public LibParam.ButtonNo Code;
        public Thickness Margin;
        public HorizontalAlignment Align;

        /// <summary>
        /// Defaults are an empty name, Button1, zero margin and left alignment.
        /// </summary>
        public MButtonEntry()
        {
            Name = "";
            Code = LibParam.ButtonNo.Button1;
            Margin = new Thickness();
            Align = HorizontalAlignment.Left;
        }
        public MButtonEntry(string name, LibParam.ButtonNo code, Thickness margin, HorizontalAlignment align)
        {
            this.Name = name;
            this.Code = code;
            this.Margin = margin;
            this.Align = align;
        }
    }
}
