using System;

namespace SupportCollector.DataHelper
{
    /// <summary>
    /// One Outlook add-in as read from its registry key: names, load status and whether it
    /// belongs to FenneTo or Blizz.
    /// </summary>
    public class AddIn
    {
        public String Name { get; set; }
        public String FriendlyName { get; set; }
        public String Description { get; set; }
        public String Status { get; set; }
        public bool IsFenneTo { get; set; }
        public bool IsBlizz { get; set; }
    }
}
