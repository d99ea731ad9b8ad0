/*
 * Holds an ordered set of report summary rows, each a field name with a summary text and an
 * include flag stored as text. Field order lives in a list, while summaries and include flags sit
 * in two dictionaries keyed by field name. Add keeps all three in step, and Included, Equals and
 * Clone walk the list to read the dictionaries. The type round-trips through ISerializable as
 * flat, indexed keys, and the private constructor rebuilds the list and dictionaries from those
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Runtime.Serialization;
using Selmetra.Thermography.SmartView.Components;

namespace Selmetra.Thermography.SmartView.ReportingUI
{
    [Serializable]
    public class ReportSummary : IReportSummary, IDisposable, ISerializable, ICloneable
    {
        /// <summary>
        /// Field names in the order they were first added; a name appears once, since Add skips
        /// names already present.
        /// </summary>
        List<string> fields = new List<string>();
        Dictionary<string, string> summarys = new Dictionary<string, string>();
        /// <summary>
        /// Include flag per field name, as text; only the exact string "True" (bool.ToString())
        /// counts as included.
        /// </summary>
        Dictionary<string, string> includes = new Dictionary<string, string>();

        public ReportSummary()
        {
        }

        #region IReportSummary Members

        /// <summary>
        /// Adds a field or, when the name is already present, keeps its position and overwrites its
        /// include flag and summary. Example: Add("True","Site","Roof") then
        /// Add("False","Site","Wall") leaves one Site entry holding "False" and "Wall". A null
        /// field name makes the dictionary calls throw ArgumentNullException.
        /// </summary>
        public void Add(string include, string field, string summary)
        {
            if (!fields.Contains(field))
            {
                fields.Add(field);
            }

            if (includes.ContainsKey(field))
            {
                includes[field] = include;
            }
            else
            {
                includes.Add(field, include);
            }

            if (summarys.ContainsKey(field))
            {
                summarys[field] = summary;
            }
            else
            {
                summarys.Add(field, summary);
            }
        }

        /// <summary>
        /// Empties the three collections but keeps the objects themselves, so references handed out
        /// through the interface properties see the empty state.
        /// </summary>
        public void Clear()
        {
            fields.Clear();
            summarys.Clear();
            includes.Clear();
        }

        /// <summary>
        /// Builds a fresh dictionary of field to summary, walking fields in list order, for entries
        /// whose include text is exactly "True"; "true", "False", null or a missing include entry
        /// leave the field out, as does a missing summary.
        /// </summary>
        public Dictionary<string, string> Included
        {
            get
            {
                Dictionary<string, string> included = new Dictionary<string, string>();
                foreach (string field in fields)
                {
                    if (includes.ContainsKey(field) && summarys.ContainsKey(field))
                    {
                        if (includes[field] == true.ToString())
                        {
                            included.Add(field, summarys[field]);
                        }
                    }
                }

                return included;
            }
        }

        /// <summary>
        /// Checks from this instance's side: each of its fields must exist in the other with equal
        /// summary and include text, compared ordinally. Any exception inside is reported as not
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                if (obj != null && obj is ReportSummary)
                {
                    ReportSummary reportSummary = obj as ReportSummary;
                    if (this.fields.Count != reportSummary.fields.Count && this.summarys.Count != reportSummary.summarys.Count && this.includes.Count != reportSummary.includes.Count)
                    {
                        return false;
                    }

                    foreach (string field in this.fields)
                    {
                        if (!reportSummary.fields.Contains(field))
                        {
                            return false;
                        }

                        if (!reportSummary.summarys.ContainsKey(field))
                        {
                            return false;
                        }

                        if (!reportSummary.includes.ContainsKey(field))
                        {
                            return false;
                        }

                        if (this.summarys.ContainsKey(field) && reportSummary.summarys.ContainsKey(field))
                        {
                            if (this.summarys[field] != reportSummary.summarys[field])
                            {
                                return false;
                            }
                        }

                        if (this.includes.ContainsKey(field) && reportSummary.includes.ContainsKey(field))
                        {
                            if (this.includes[field] != reportSummary.includes[field])
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                }
            }
            catch
            {
                return false;
            }

            return false;
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// Produces a copy with new collections holding the same strings. The whole field list is
        /// copied, but summary and include entries are copied only for fields that have both, so a
        /// field restored without an include entry has neither in the copy.
        /// </summary>
        public object Clone()
        {
            ReportSummary copy = new ReportSummary();
            if (this.fields != null)
            {
                copy.fields.AddRange(this.fields);
                foreach (string field in this.fields)
                {
                    if (this.includes.ContainsKey(field) && this.summarys.ContainsKey(field))
                    {
                        copy.includes.Add(field, this.includes[field]);
                        copy.summarys.Add(field, this.summarys[field]);
                    }
                }
            }

            return copy;
        }

        #endregion
        #region SerializationMembers
        /// <summary>
        /// Field i is stored under field_i, its summary under summary_field_i and its include flag
        /// under includes_field_i.
        /// </summary>
        private const string SUMMARY = "summary_";
        private const string FIELD = "field_";
        private const string INCLUDES = "includes_";
        #endregion

        #region IReportSummary Members

        /// <summary>
        /// These return the live list and dictionaries, not copies, so changes made through them
        /// alter this object directly.
        /// </summary>
        List<string> IReportSummary.Fields
        {
            get { return fields; }
        }

        Dictionary<string, string> IReportSummary.Summarys
        {
            get { return summarys; }
        }

        Dictionary<string, string> IReportSummary.Includes
        {
            get { return includes; }
        }

        void IReportSummary.Add(string include, string field, string summary)
        {
            this.Add(include, field, summary);
        }

        void IReportSummary.Clear()
        {
            this.Clear();
        }

        Dictionary<string, string> IReportSummary.Included
        {
            get { return this.Included; }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Each collection goes to DisposeMember, which acts only on objects that implement
        /// IDisposable.
        /// </summary>
        void IDisposable.Dispose()
        {
            DisposeMember(this.fields);
            DisposeMember(this.summarys);
            DisposeMember(this.includes);
        }

        private void DisposeMember(Object member)
        {
            IDisposable disposable = member as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// For every entry whose name starts with field_, rescans all entries for summary_ and
        /// includes_ plus that same name. Example: field_0 "Site" pulls summary_field_0 "Roof" and
        /// includes_field_0 "True". Fields come back in the stored entries' enumeration order, and
        /// a missing include key leaves that field without an include entry.
        /// </summary>
        private ReportSummary(SerializationInfo info, StreamingContext context)
        {
            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                SerializationEntry item = enumerator.Current;
                if (item.Name.StartsWith(FIELD))
                {
                    string field = info.GetString(item.Name);
                    fields.Add(field);
                    SerializationInfoEnumerator enumSum = info.GetEnumerator();
                    while (enumSum.MoveNext())
                    {
                        SerializationEntry itemSum = enumSum.Current;
                        if (itemSum.Name == SUMMARY + item.Name)
                        {
                            string summary = info.GetString(itemSum.Name);
                            summarys.Add(field, summary);
                        }
                    }
                    enumSum = info.GetEnumerator();
                    while (enumSum.MoveNext())
                    {
                        SerializationEntry itemInc = enumSum.Current;
                        if (itemInc.Name == INCLUDES + item.Name)
                        {
                            string include = info.GetString(itemInc.Name);
                            includes.Add(field, include);
                        }
                    }
                }
            }
        }
        #region ISerializable Members

        /// <summary>
        /// Each field is keyed by its list index, so the constructor can pair it with its summary
        /// and include keys by name.
        /// </summary>
        void System.Runtime.Serialization.ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                string field = fields[i];
                info.AddValue(FIELD + i.ToString(), field);
                // A null or empty include flag is not written, so after restore that field has
                // no include entry at all rather than an empty string.
                if (summarys.ContainsKey(field))
                {
                    info.AddValue(SUMMARY + FIELD + i.ToString(), summarys[field]);
                }
                if (includes.ContainsKey(field) && !String.IsNullOrEmpty(includes[field]))
                {
                    info.AddValue(INCLUDES + FIELD + i.ToString(), includes[field]);
                }
            }
        }

        #endregion
    }
}
