using System;

namespace Zalmezo.Mobile.Authorizations
{
    /// <summary>
    /// One entry of the root page's menu: the page it opens and, for the list, whether it shows
    /// the history.
    /// </summary>
    public class MasterPageItem
    {
        #region Properties

        public string Title { get; set; }

        public string IconSource { get; set; }

        public Type TargetType { get; set; }

        public bool History { get; set; }

        #endregion Properties
    }
}
