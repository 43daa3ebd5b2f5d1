/*
 * Turns a URL into an action name and a parameter dictionary for an IWebActionHandler, and
 * declares the page-loading and script hooks each subclass implements.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace BraneTro.Views.Interfaces
{
    public abstract class AbstractWebkitClient
    {
        public bool OnUrlLoading(string url, IWebActionHandler handler)
        {
            var arr = url.Split('#');
            var dict = new Dictionary<string,string>();

            // For "p?a=1&b#save" the action becomes "save" with a=1 and b empty; without '#', the
            // url passes unchanged with no parameters.
            if (arr.Length > 1) {
                url = arr[1];
                arr = arr[0].Split("?&".ToCharArray());
                // A part without '=' gets an empty value, and a repeated key keeps its last value.
                foreach (var p in arr.Skip(1).Select(x => x.Split('=')))
                    dict[p[0]] = p.Length > 1 ? p[1] : "";
            }

            return handler.HandleAction(url, dict);
        }

        public abstract void OnPageLoaded();

        public abstract Object EvaluateJavascript(string js);

        public abstract void LoadPageInAsset(string localPage);
    }
}
