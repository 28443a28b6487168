/*
 * Searches a JSON tree for every property with a given name and returns the matching values in
 * document order. GetConfigValue takes the first match as an object. The search walks objects and
 * arrays recursively, depth first, and other token types end it.
 */
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace CymeLio
{
    public static class Helper
    {
        /// <summary>
        /// Returns null when nothing matches; if the first match is not a JSON object, the cast
        /// throws.
        /// </summary>
        public static JObject GetConfigValue(JObject configList, string configName)
        {
            List<JToken> subBoards = configList.FindTokens(configName);

            if (subBoards.Count == 0)
            {
                return null;
            }

            return (JObject)subBoards[0];
        }

        /// <summary>
        /// 根据名称找到Token
        /// </summary>
        public static List<JToken> FindTokens(this JToken containerToken, string name)
        {
            var matches = new List<JToken>();
            FindTokens(containerToken, name, matches);
            return matches;
        }

        private static void FindTokens(JToken containerToken, string name, List<JToken> matches)
        {
            if (containerToken.Type == JTokenType.Object)
            {
                foreach (JProperty child in containerToken.Children<JProperty>())
                {
                    if (child.Name == name)
                    {
                        matches.Add(child.Value);
                    }
                    // The search also recurses into the matched value, so searching {"x":{"x":1}}
                    // for "x" yields the outer object first, then 1.
                    FindTokens(child.Value, name, matches);
                }
            }
            else if (containerToken.Type == JTokenType.Array)
            {
                foreach (JToken child in containerToken.Children())
                {
                    FindTokens(child, name, matches);
                }
            }
        }
    }
}
