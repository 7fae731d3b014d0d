/*
 * Turns one subscription JSON token into a value object holding its ids, raw and mapped type,
 * display name, bundles, first history entry and a "Student"/"Pupil" label, and turns a list of
 * these back into a JSON array. The JToken constructor reads fixed JSONPath locations and maps the
 * raw type text through GetSubscriptionType. Only for a recognised type does it go on to read the
 * name, bundles, history and the global-stage check. The nested BundleData and HistoryData classes
 * each parse their own sub-token and leave missing fields at their defaults.
 * SubscriptionListToJSON copies five fields into the private SubscriptionJSON shape before
 * Json.NET serialises it, so ID, Type, History, MobileAccess and StudentOrPupil are never written.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using TORLAVAN.Model.Data.Content;

namespace TORLAVAN.Model.Data.Content
{
    public sealed class SubscriptionVO
    {
        /// <summary>
        /// Raw text of "$.mobileAccess", set only by the JSON constructor and left null when that
        /// token is absent.
        /// </summary>
        public string MobileAccess { get; private set; }

        /// <summary>
        /// Produces an array of objects with the keys TypeString, FancyUIName, ExternalId,
        /// IsSOLRARELPlatform and bundles. An empty list gives "[]". Each bundle is written with
        /// all of its public properties, so the computed DisplayName appears next to Stage and
        /// Level.
        /// </summary>
        public static string SubscriptionListToJSON(List<SubscriptionVO> subscriptions)
        {
            return JsonConvert.SerializeObject(SubscriptionVOsToSubscriptionJSONs(subscriptions));
        }

        /// <summary>
        /// Keeps the input order with one entry per subscription. A null list throws when the
        /// foreach starts.
        /// </summary>
        private static List<SubscriptionJSON> SubscriptionVOsToSubscriptionJSONs(List<SubscriptionVO> subscriptions)
        {
            List<SubscriptionJSON> subs = new List<SubscriptionJSON>();

            foreach (var sub in subscriptions)
            {
                subs.Add(SubscriptionVOToSubscriptionJSON(sub));
            }

            return subs;
        }

        /// <summary>
        /// The bundles field receives the same list reference as Bundle, so the JSON shape and the
        /// value object share one list.
        /// </summary>
        private static SubscriptionJSON SubscriptionVOToSubscriptionJSON(SubscriptionVO subscription)
        {
            return new SubscriptionJSON
                {
                    TypeString = subscription.TypeString,
                    FancyUIName = subscription.FancyUIName,
                    ExternalId = subscription.ExternalId,
                    IsSOLRARELPlatform = subscription.IsSOLRARELPlatform,
                    bundles = subscription.Bundle
                };
        }
        

        /// <summary>
        /// Text of "$.id", or the placeholder "&lt;no id&gt;" when the JSON has no id. It is
        /// assigned before GetSubscriptionType runs, so that method's warning log can include it.
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// This is the variable which is used to identify ACE Content uniquely.
        /// </summary>
        /// 
        public string ExternalId { get; private set; }
        /// <summary>
        /// Output shape for SubscriptionListToJSON. Its member names become the JSON keys, so
        /// renaming any of them changes the serialised format.
        /// </summary>
        [Serializable]
        private class SubscriptionJSON
        {
            //
            // Summary:
            //     A list of bundles for this subscription
            public List<BundleData> bundles;

            
            //
            // Summary:
            //     The fancy name of this sub that shows up often in the UI can be localized
            public string FancyUIName { get; set; }
            //
            // Summary:
            //     This is the RAW externalId as it comes from Navio
            public string ExternalId { get; set; }
            //
            // Summary:
            //     This is the RAW subscription type text as it comes from Navio
            public string TypeString { get; set; }

            /// <summary>
            /// Copied from the value object, which neither constructor sets, so it is false unless
            /// a caller assigns it first.
            /// </summary>
            public bool IsSOLRARELPlatform { get; set; }
        }
        //
        // Summary:
        //     The type fo this sub in convenient enum format
        public string TypeString { get; private set; }
        /// <summary>
        /// Derived from TypeString by GetSubscriptionType in both constructors. A value of None in
        /// the JSON constructor stops the parsing of name, bundles and history.
        /// </summary>
        public SubscriptionType Type { get; private set; }

        /// <summary>
        /// Several raw type strings can share one value: two map to StudentsApp and two to
        /// DigitalBook, and any unrecognised string maps to None.
        /// </summary>
        public enum SubscriptionType
        {
            /// <summary>
            /// Type for Ace Content i.e. book
            /// </summary>
            TapAndTeach,
            /// <summary>
            /// Type for Child
            /// </summary>
            StudentsApp,
            /// <summary>
            /// Type for resources
            /// </summary>
            ResourceBank,
            /// <summary>
            /// Type for test generator
            /// </summary>
            TestGenerator,
            /// <summary>
            /// Type for enchanced teacher ebook
            /// </summary>
            EnchancedTeacherEbook,

            DigitalBook,

            MagicPhonics,
            /// <summary>
            /// Fallback for any type string that GetSubscriptionType does not recognise, null
            /// included.
            /// </summary>
            None
        }

        //
        // Summary:
        //     The FancyUIName of this sub that shows up often in the UI can be localized
        public string FancyUIName { get; private set; }

        /// <summary>
        /// "Student" when any of four text fields mentions "global stage", otherwise "Pupil". The
        /// JSON constructor leaves it null when Type is None.
        /// </summary>
        public string StudentOrPupil {get; private set;}
        //
        // Summary:
        //     The history info for this sub
        public HistoryData History { get; private set; }

        /// <summary>
        /// The only property with a public setter, so callers can change it after construction.
        /// </summary>
        public bool IsSOLRARELPlatform { get; set; }

        /// <summary>
        /// The JSON constructor starts this list empty, and it stays empty for type None. The other
        /// constructor stores the caller's list as given, including null.
        /// </summary>
        public List<BundleData> Bundle { get; private set; }
        public class BundleData
        {
            public string ID { get; private set; }

            public string Stage { get; private set; }

            public string Level { get; private set; }

            /// <summary>
            /// Joins Stage and Level with one space, e.g. "Stage 3" and "Level 2" give "Stage 3
            /// Level 2". A null part concatenates as empty, so Stage "A" with no Level gives "A ".
            /// </summary>
            public string DisplayName
            {
                get
                {
                    return this.Stage + " " + this.Level;
                }
            }

            public string ExternalID { get; private set; }

            /// <summary>
            /// A null token leaves every property null. "name.en" is read as an array, with the
            /// stage at index 0 and the level at index 1, and each missing piece stays null
            /// independently.
            /// </summary>
            public BundleData(JToken bundleToken)
            {
                if (bundleToken != null)
                {
                    JToken jToken = bundleToken.SelectToken("$.id");
                    if (jToken != null)
                    {
                        this.ID = jToken.ToString();
                    }
                    JToken jToken2 = bundleToken.SelectToken("$.name.en[0]");
                    if (jToken2 != null)
                    {
                        this.Stage = jToken2.ToString();
                    }
                    JToken jToken3 = bundleToken.SelectToken("$.name.en[1]");
                    if (jToken3 != null)
                    {
                        this.Level = jToken3.ToString();
                    }

                    JToken jToken4 = bundleToken.SelectToken("$.externalId");
                    if (jToken4 != null)
                    {
                        this.ExternalID = jToken4.ToString();
                    }
                }
            }

            /// <summary>
            /// ExternalID stays null when a bundle is built this way.
            /// </summary>
            public BundleData(string id, string stage, string level)
            {
                this.ID = id;
                this.Stage = stage;
                this.Level = level;
            }
        }

        public class HistoryData
        {
            public DateTime StartData { get; private set; }

            public DateTime EndDate { get; private set; }

            /// <summary>
            /// A null token leaves both dates at DateTime.MinValue, while a token with a missing or
            /// empty date gets the fallback date instead.
            /// </summary>
            public HistoryData(JToken historyToken)
            {
                if (historyToken != null)
                {
                    JToken jToken = historyToken.SelectToken("$.startDate");
                    JToken jToken2 = historyToken.SelectToken("$.endDate");
                    string value = (jToken != null) ? jToken.ToString() : null;
                    string value2 = (jToken2 != null) ? jToken2.ToString() : null;
                    // The fallback is 1 January of year 99, used for whichever of the two dates is
                    // missing or empty.
                    DateTime startDate = new DateTime(99, 1, 1);
                    // The inner Convert.ToDateTime parses the text with the current culture and
                    // throws FormatException on unparseable text. The outer call only passes the
                    // DateTime through.
                    this.StartData = Convert.ToDateTime(string.IsNullOrEmpty(value) ? startDate : Convert.ToDateTime(value));
                    this.EndDate = Convert.ToDateTime(string.IsNullOrEmpty(value2) ? startDate : Convert.ToDateTime(value2));
                }
            }

            public HistoryData(DateTime startDate, DateTime endDate)
            {
                this.StartData = startDate;
                this.EndDate = endDate;
            }
        }

        public SubscriptionVO(JToken sub)
        {
            Bundle = new List<BundleData>();
            JToken jToken = sub.SelectToken("$.id");
            this.ID = ((jToken != null) ? jToken.ToString() : "<no id>");

            JToken jToken4 = sub.SelectToken("$.typeData.externalId");
            this.ExternalId = ((jToken4 != null) ? jToken4.ToString() : "<no id>");
            
            // Requires "$.typeData.type". Unlike id and externalId it has no null check, so if it
            // is absent, ToString is called on null and throws.
            this.TypeString = sub.SelectToken("$.typeData.type").ToString();
            // Type must be set here, before the check below, because every remaining field depends
            // on it.
            this.Type = this.GetSubscriptionType(this.TypeString);
            JToken jToken2 = sub.SelectToken("$.mobileAccess");
            
            if (jToken2 != null)
            {
                this.MobileAccess = jToken2.ToString();
                UnityEngine.Debug.Log("mobileAccess:- " + jToken2.ToString());
            }

            // For an unrecognised type, FancyUIName, History and StudentOrPupil stay null and
            // Bundle stays empty.
            if (this.Type != SubscriptionType.None)
            {
                JToken jToken3 = sub.SelectToken("$.translations.en.component");
                this.FancyUIName = ((jToken3 != null) ? jToken3.ToString() : "<no name>");
                // Each element of the "bundles" array becomes one BundleData, in array order. If
                // the array is absent, no bundles are added.
                IEnumerator<JToken> enumerator = sub.SelectTokens("bundles[*]").GetEnumerator();
                while (enumerator.MoveNext())
                {
                    JToken current = enumerator.Current;
                    this.Bundle.Add(new BundleData(current));
                }
                // Only the first history entry is kept. When "history" is absent, the null token
                // yields a HistoryData with both dates at DateTime.MinValue.
                this.History = new HistoryData(sub.SelectToken("$.history[0]"));
                bool globalStage = this.IsGlobalStage(sub);
                this.StudentOrPupil = globalStage? "Student": "Pupil";
            }
        }

        /// <summary>
        /// MobileAccess and IsSOLRARELPlatform stay unset here, and Type is derived from typeString.
        /// </summary>
        public SubscriptionVO(string id, string externalid, string typeString, string fancyUIName, List<BundleData> bundle, HistoryData history, bool globalStage)
        {
            this.ID = id;
            this.ExternalId = externalid;
            this.TypeString = typeString;
            this.Type = this.GetSubscriptionType(typeString);
            this.FancyUIName = fancyUIName;
            this.Bundle = bundle;
            this.History = history;
            this.StudentOrPupil = globalStage ? "Student" : "Pupil";
        }

        /// <summary>
        /// Compares the raw string exactly and case-sensitively against a fixed set of keys.
        /// Anything else, null included, is logged and returns None.
        /// </summary>
        public SubscriptionVO.SubscriptionType GetSubscriptionType(string type)
        {
            SubscriptionVO.SubscriptionType result = SubscriptionVO.SubscriptionType.None;
            if (type == "MACTEACHERLESSONPATHWAYS")
            {
                result = SubscriptionVO.SubscriptionType.TapAndTeach;
            }
            else
            {
                if (type == "MACDIGITALPRACTICE")
                {
                    result = SubscriptionVO.SubscriptionType.StudentsApp;
                }
                else if (type == "NAVIOHYBRIDNONPRINTDELIVERED")
                {
                    result = SubscriptionVO.SubscriptionType.StudentsApp;
                }
                else
                {
                    if (type == "RESOURCEPACK")
                    {
                        result = SubscriptionVO.SubscriptionType.ResourceBank;
                    }
                    else
                    {
                        if (type == "TESTGENERATOR")
                        {
                            result = SubscriptionVO.SubscriptionType.TestGenerator;
                        }
                        else
                        {
                            if (type == "MACTEACHINGNOTES")
                            {
                                result = SubscriptionVO.SubscriptionType.EnchancedTeacherEbook;
                            }
                            else if (type == "MACDIGIALACTIVITYBOOK" || type == "MACDIGITALPUPILSSTUDENTBOOKS")
                            {
                                result = SubscriptionVO.SubscriptionType.DigitalBook;
                            }
                            else if (type == "MAGICPHONICS")
                            {
                                result = SubscriptionVO.SubscriptionType.MagicPhonics;
                            }
                            else
                            {
                                DebugUtility.Log("<color=yellow>Invalid subscription for Navio has been ignored:  KEY=" + type + " " + this.ID + "</color>");
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Lower-cases four optional texts and checks each for the substring "global stage"; one
        /// match is enough. For example, the title "Global Stage English 4" returns true, so the
        /// label becomes "Student".
        /// </summary>
        private bool IsGlobalStage(JToken sub)
        {
            JToken jToken = sub.SelectToken("$.translations.en.title");
            JToken jToken2 = sub.SelectToken("$.translations.en.desc");
            JToken jToken3 = sub.SelectToken("$.bundles[0].name.en[0]");
            JToken jToken4 = sub.SelectToken("$.bundles[0].description");
            bool isGlobalStageFromTitle = jToken != null && jToken.ToString().ToLower().Contains("global stage");
            bool isGlobalStageFromDescription = jToken2 != null && jToken2.ToString().ToLower().Contains("global stage");
            bool isGlobalStageFromBundle = jToken3 != null && jToken3.ToString().ToLower().Contains("global stage");
            bool isGlobalStageFromBundleDescription = jToken4 != null && jToken4.ToString().ToLower().Contains("global stage");
            return isGlobalStageFromTitle || isGlobalStageFromDescription || isGlobalStageFromBundle || isGlobalStageFromBundleDescription;
        }

        /// <summary>
        /// A substring test on the raw text. It separates NAVIOHYBRIDNONPRINTDELIVERED from
        /// MACDIGITALPRACTICE, although both map to StudentsApp. It requires a non-null TypeString.
        /// </summary>
        public bool IsHybrid
        {
            get
            {
                return TypeString.Contains("NAVIOHYBRIDNONPRINTDELIVERED");
            }
        }
    }

}
