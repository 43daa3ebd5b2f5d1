/*
 * Menu entry with name, group and icon text, a nullable page value and an Action delegate.
 */
using System;
namespace BraneTro.Models.UI
{
    public class LORRIRIAMenuItem
    {
        public string Name { get; set; }
        public string Group { get; set; }
        public string Icon { get; set; }
        public LORRIRIAPage? Page { get; set; }
        public Action Action { get; set; }
    }
}
