/*
 * Keeps the report control's history of the user's past choices: colors, images and texts in fixed
 * History collections, plus a Hashtable of histories keyed by summary field name. Callers reach
 * the live collections only through the IReportHistoryManager properties, so their changes stay in
 * this object. Dispose releases every member that implements IDisposable. Custom serialization
 * writes each fixed history under a constant name and each field history under "field_" plus its
 * key, and the private constructor reads them back the same way.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Runtime.Serialization;

using Selmetra.Thermography.SmartView.Components;

namespace Selmetra.Thermography.SmartView.ReportingUI
{
    /// <summary>
    /// Virtualizes the user's history of choices in the Report Control.
    /// The values in this collection keep track of the user's preferences while
    /// he customizes his report.
    /// </summary>
    [Serializable]
    public class ReportHistoryManager : IReportHistoryManager, IDisposable, ISerializable
    {
        /// <summary>
        /// These strings are the entry names in the serialized data; GetObjectData and the
        /// deserializing constructor must use the same name, or data saved earlier can no longer be
        /// read.
        /// </summary>
        private const string colorHistoryDataName       = "colorHistory";
        private const string fontHistoryDataName        = "fontHistory";
        private const string watermarkHistoryDataName   = "watermarkHistory";
        private const string logoHistoryDataName        = "logoHistory";
        private const string titlePageImageHistoryDataName  = "titlePageImageHistory";
        private const string reportTitleHistoryDataName     = "reportTitleHistory";
        private const string reportSubtitleHistoryDataName  = "reportSubtitleHistory";
        private const string companyNameHistoryDataName     = "companyNameHistory";
        private const string companyContactInfoHistoryDataName  = "companyContactInfoHistory";
        private const string clientNameHistoryDataName      = "clientNameHistory";
        private const string clientContactInfoHistoryDataName   = "clientContactInfoHistory";
        private const string reportSummaryHistoryDataName       = "reportSummaryHistory";
        private const string pageHeaderHistoryDataName      = "pageHeaderHistory";
        private const string pageFooterHistoryDataName      = "pageFooterHistory";

        /// <summary>
        /// Every history starts as an empty collection, so a new manager never hands out null.
        /// </summary>
        private IHistory<Color>  colorHistory       = new History<Color>();
        private IHistory<Image>  watermarkHistory   = new History<Image>();
        private IHistory<Image>  logoHistory        = new History<Image>();
        private IHistory<Image>  titlePageImageHistory  = new History<Image>();
        private IHistory<string> reportTitleHistory     = new History<string>();
        private IHistory<string> reportSubtitleHistory  = new History<string>();
        private IHistory<string> companyNameHistory     = new History<string>();
        private IHistory<string> companyContactInfoHistory  = new History<string>();
        private IHistory<string> clientNameHistory      = new History<string>();
        private IHistory<string> clientContactInfoHistory   = new History<string>();
        private IHistory<string> reportSummaryHistory   = new History<string>();
        private IHistory<string> pageHeaderHistory  = new History<string>();
        private IHistory<string> pageFooterHistory  = new History<string>();
        /// <summary>
        /// Maps a summary field name to that field's history. The keys must be strings, because
        /// Dispose and GetObjectData cast each key to String while looping.
        /// </summary>
        private Hashtable        reportSummaryFieldHistories    = new Hashtable();

        public ReportHistoryManager()
        {
        }

        #region IReportHistoryManager Members

        /// <summary>
        /// Explicit interface members are reachable only through an IReportHistoryManager
        /// reference. Each returns the stored instance itself, so additions made by the caller are
        /// later disposed and serialized with this object.
        /// </summary>
        IHistory<Color> IReportHistoryManager.ColorHistory
        {
            get { return this.colorHistory; }
        }
        IHistory<Image> IReportHistoryManager.WatermarkHistory
        {
            get { return this.watermarkHistory; }
        }
        IHistory<Image> IReportHistoryManager.LogoHistory
        {
            get { return this.logoHistory; }
        }
        IHistory<Image> IReportHistoryManager.TitlePageImageHistory
        {
            get { return this.titlePageImageHistory; }
        }
        IHistory<string> IReportHistoryManager.ReportTitleHistory
        {
            get { return this.reportTitleHistory; }
        }
        IHistory<string> IReportHistoryManager.ReportSubtitleHistory
        {
            get { return this.reportSubtitleHistory; }
        }
        IHistory<string> IReportHistoryManager.CompanyNameHistory
        {
            get { return this.companyNameHistory; }
        }
        IHistory<string> IReportHistoryManager.CompanyContactInfoHistory
        {
            get { return this.companyContactInfoHistory; }
        }
        IHistory<string> IReportHistoryManager.ClientNameHistory
        {
            get { return this.clientNameHistory; }
        }
        IHistory<string> IReportHistoryManager.ClientContactInfoHistory
        {
            get { return this.clientContactInfoHistory; }
        }
        IHistory<string> IReportHistoryManager.ReportSummaryHistory
        {
            get { return this.reportSummaryHistory; }
        }
        IHistory<string> IReportHistoryManager.PageHeaderHistory
        {
            get { return this.pageHeaderHistory; }
        }
        IHistory<string> IReportHistoryManager.PageFooterHistory
        {
            get { return this.pageFooterHistory; }
        }
        Hashtable IReportHistoryManager.ReportSummaryFieldHistories
        {
            get { return this.reportSummaryFieldHistories; }
        }

        /// <summary>
        /// Disposes the thirteen fixed histories and then every value in the field table. Values
        /// that do not implement IDisposable are skipped, not rejected.
        /// </summary>
        void IDisposable.Dispose()
        {
            DisposeMember(colorHistory);
            DisposeMember(watermarkHistory);
            DisposeMember(logoHistory);
            DisposeMember(titlePageImageHistory);
            DisposeMember(reportTitleHistory);
            DisposeMember(reportSubtitleHistory);
            DisposeMember(companyNameHistory);
            DisposeMember(companyContactInfoHistory);
            DisposeMember(clientNameHistory);
            DisposeMember(clientContactInfoHistory);
            DisposeMember(reportSummaryHistory);
            DisposeMember(pageHeaderHistory);
            DisposeMember(pageFooterHistory);
            // A key that is not a string throws InvalidCastException here and stops the disposal
            // of the remaining entries.
            foreach ( String key in reportSummaryFieldHistories.Keys )
            {
                DisposeMember( reportSummaryFieldHistories[key] );
            }
        }

        /// <summary>
        /// Accepts any object, including null: the 'as' cast yields null and nothing happens.
        /// </summary>
        private void DisposeMember(object member)
        {
            IDisposable disposable = member as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
        #endregion


        #region Serialization

        /// <summary>
        /// The formatter calls this constructor during deserialization. Field initializers still
        /// run first, so the fixed histories are created and then replaced, and the Hashtable
        /// starts empty before the loop below fills it. GetValue throws if one of the fixed names
        /// is absent from the stream.
        /// </summary>
        private ReportHistoryManager(SerializationInfo info, StreamingContext context)
        {
            // Each entry is read as the concrete History type and then stored under the interface
            // type of its field.
            colorHistory = (IHistory<Color>)info.GetValue(colorHistoryDataName, typeof(History<Color>));
            watermarkHistory = (IHistory<Image>)info.GetValue(watermarkHistoryDataName, typeof(History<Image>));
            logoHistory = (IHistory<Image>)info.GetValue(logoHistoryDataName, typeof(History<Image>));
            titlePageImageHistory = (IHistory<Image>)info.GetValue(titlePageImageHistoryDataName, typeof(History<Image>));
            reportTitleHistory = (IHistory<String>)info.GetValue(reportTitleHistoryDataName, typeof(History<String>));
            reportSubtitleHistory = (IHistory<String>)info.GetValue(reportSubtitleHistoryDataName, typeof(History<String>));
            companyNameHistory = (IHistory<String>)info.GetValue(companyNameHistoryDataName, typeof(History<String>));
            companyContactInfoHistory = (IHistory<String>)info.GetValue(companyContactInfoHistoryDataName, typeof(History<String>));
            clientNameHistory = (IHistory<String>)info.GetValue(clientNameHistoryDataName, typeof(History<String>));
            clientContactInfoHistory = (IHistory<String>)info.GetValue(clientContactInfoHistoryDataName, typeof(History<String>));
            reportSummaryHistory = (IHistory<String>)info.GetValue(reportSummaryHistoryDataName, typeof(History<String>));
            pageHeaderHistory = (IHistory<String>)info.GetValue(pageHeaderHistoryDataName, typeof(History<String>));
            pageFooterHistory = (IHistory<String>)info.GetValue(pageFooterHistoryDataName, typeof(History<String>));

            // The field histories have no fixed names, so every entry is scanned and only the ones
            // carrying the prefix are kept. None of the fixed names begin with "field_", so they
            // never land in the table.
            SerializationInfoEnumerator myEnum = info.GetEnumerator();
            while (myEnum.MoveNext())
            {
                SerializationEntry e = myEnum.Current;
                if (e.Name.StartsWith("field_"))
                {
                    // Drops the six-character prefix, for example "field_Location" becomes the key
                    // "Location". The entry's value is stored as read, without a type check.
                    String fieldName = e.Name.Substring(6);
                    reportSummaryFieldHistories[fieldName] = e.Value;
                }
            }

        }

        /// <summary>
        /// Writes the fixed histories under their constant names, then one entry per field history.
        /// SerializationInfo rejects a repeated name, but the prefix keeps field entries apart from
        /// the fixed ones, and Hashtable keys are unique.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(colorHistoryDataName, colorHistory);
            info.AddValue(watermarkHistoryDataName, watermarkHistory);
            info.AddValue(logoHistoryDataName, logoHistory);
            info.AddValue(titlePageImageHistoryDataName, titlePageImageHistory);
            info.AddValue(reportTitleHistoryDataName, reportTitleHistory);
            info.AddValue(reportSubtitleHistoryDataName, reportSubtitleHistory);
            info.AddValue(companyNameHistoryDataName, companyNameHistory);
            info.AddValue(companyContactInfoHistoryDataName, companyContactInfoHistory);
            info.AddValue(clientNameHistoryDataName, clientNameHistory);
            info.AddValue(clientContactInfoHistoryDataName, clientContactInfoHistory);
            info.AddValue(reportSummaryHistoryDataName, reportSummaryHistory);
            info.AddValue(pageHeaderHistoryDataName, pageHeaderHistory);
            info.AddValue(pageFooterHistoryDataName, pageFooterHistory);

            foreach (String key in reportSummaryFieldHistories.Keys)
            {
                // The prefix added here is what the constructor's StartsWith test and Substring(6)
                // rely on; changing it in only one place loses the field histories on reload.
                info.AddValue("field_" + key, reportSummaryFieldHistories[key]);
            }

        }


        #endregion
    }
}
