/*
 * Picks a UI language from the system culture and makes its resource dictionary the last one
 * merged into the application resources, where GetDefines reads localized strings. The
 * parameterless InitLanguage maps the culture name to one of three codes, stores it in culture,
 * then calls InitLanguage(string) to reorder the dictionaries. GetDefines only returns the chosen
 * language after that reordering has run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace QuadaVel.Matrix.Class
{

    public class LanguageManage
    {
        /// <summary>
        /// Starts as "en-us" and changes only when the parameterless InitLanguage runs; calling
        /// InitLanguage(string) directly does not update it.
        /// </summary>
        private static string culture = "en-us";
        public static string Culture { get { return culture; } }

        public static void InitLanguage()
        {
            var cur = "en-us";
            try
            {
                // 获取当前系统语言
                cur =  CultureInfo.CurrentUICulture.Name.ToLower();
                System.Diagnostics.Trace.TraceInformation(cur);
                if (string.IsNullOrEmpty(cur))
                {
                    // 如果系统语言获取为空，默认为英文
                    cur = "en-us";
                }
                else
                {
                    // The Traditional Chinese regions are tested before the broader "zh" check,
                    // because "zh-tw" would otherwise fall into "zh-cn". Examples: "zh-tw" gives
                    // "zh-hk", "zh-sg" gives "zh-cn", and "fr-fr" gives "en-us".
                    if (cur.Contains("zh-tw") || cur.Contains("zh-hk"))
                    {
                        cur = "zh-hk";
                    }
                    else if (cur.Contains("zh-cn") || cur.Contains("zh") || cur.Contains("cn"))
                    {
                        cur = "zh-cn";
                    }
                    else
                    {
                        cur = "en-us";
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while reading the culture falls back to English.
                cur = "en-us";
            }

            culture = cur;
            
            // Load language resources
            InitLanguage(Culture);
        }

        public static void InitLanguage(string lang)
        {
            // The search below runs on this copy of the merged dictionaries, taken before the live
            // collection is changed.
            var source = new List<ResourceDictionary>();

            // 首先把原来的语言列表复制到一份list中
            foreach (var merged in Application.Current.Resources.MergedDictionaries)
            {
                source.Add(merged);
            }

            // 查找出对应语言的Resouces.xaml列表
            var requestedCulture = string.Format("/Resources/Languages/{0}.xaml", lang);
            // The match is an exact, case-sensitive comparison with the path the dictionary was
            // merged with.
            var resourceDictionary = source.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            if (resourceDictionary == null)
            {
                requestedCulture = "/Resources/Languages/en-us.xaml";
                resourceDictionary = source.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            }

            // If neither the requested dictionary nor the English one is merged, the dictionaries
            // are left unchanged.
            if (resourceDictionary != null)
            {
                // Removing and re-adding the dictionary moves it to the end, so its keys override
                // earlier dictionaries and Last() in GetDefines finds it.
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
        }

        // 获取当前的国际化字符
        public static string GetDefines(string str)
        {
            if (Application.Current == null)
            {
                return "exit";
            }
            // Looks the key up only in the last merged dictionary, which InitLanguage places
            // there.
            return Application.Current.Resources.MergedDictionaries.Last()[str].ToString();
        }

    }
}
