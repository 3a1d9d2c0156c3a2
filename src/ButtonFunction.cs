/*
 * Turns one JSON menu entry into a ButtonFunction and, through childMenuList, into a whole tree of
 * them. The functionCode and functionName keys are read unconditionally; the URL and the two icon
 * fields are set only when their key holds a JSON string, otherwise they stay null.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Windows;

namespace EasyClassServer {

    public class ButtonFunction {
        public string Code;
        public string Name;
        public string Url;
        public string IconUrl1;
        public string IconUrl2;

        /// <summary>
        /// Stays null, not empty, when the JSON has no childMenuList array, so callers must check
        /// for null before iterating.
        /// </summary>
        public List<ButtonFunction> children;

        public ButtonFunction(JObject jo) {
            Code = jo["functionCode"].ToObject<string>();
            Name = jo["functionName"].ToObject<string>();
            if (jo.ContainsKey("functionH5Url") && jo["functionH5Url"].Type == JTokenType.String) {
                Url = jo["functionH5Url"].ToObject<string>();
            }
            if (jo.ContainsKey("functionIconUrl")&& jo["functionIconUrl"].Type == JTokenType.String) {
                IconUrl1 = jo["functionIconUrl"].ToObject<string>();
            }
            if (jo.ContainsKey("functionPressedIconUrl") && jo["functionPressedIconUrl"].Type == JTokenType.String) {
                IconUrl2 = jo["functionPressedIconUrl"].ToObject<string>();
            }
            if (jo.ContainsKey("childMenuList") && jo["childMenuList"].Type == JTokenType.Array) {
                children = new List<ButtonFunction>();
                var subMenus = jo["childMenuList"].ToObject<JArray>();
                for (int i = 0; i < subMenus.Count; i++) {
                    children.Add(new ButtonFunction(subMenus[i] as JObject));
                }
            }
        }
    }
}
