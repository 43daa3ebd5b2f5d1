/*
 * Handles a named action with its string attributes, reporting the result as a bool, and is told
 * when the action completes.
 */
using System.Collections.Generic;

namespace BraneTro.Views.Interfaces
{
    public interface IWebActionHandler
    {
        #region [ Functions ]
        bool HandleAction(string action, Dictionary<string, string> attrs);
        void OnActionCompleted();
        #endregion
    }
}
