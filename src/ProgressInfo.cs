/*
 * Turns an XML status report of a conversion job into a ProgressInfo holding a state, a percentage
 * and a note. ParseInfo reads root/StatusInfo and its Status, Progress and Memo children and keeps
 * defaults for anything absent. It never throws: any failure becomes an ERROR result carrying the
 * exception message. The Progresser window feeds it each polled response.
 */
using System;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SimpleSmoothStreaming
{
    public class ProgressInfo
    {
        /// <summary>
        /// Defaults are READY, 0 and an empty memo, which is what a ProgressInfo reports until
        /// something sets it.
        /// </summary>
        TypeEnum.CONVERT_STATE status = TypeEnum.CONVERT_STATE.READY;
        double progress=0;
        string memo="";

        public TypeEnum.CONVERT_STATE Status
        {
            get { return status; }
            set { status = value; }
        }
        public double Progress
        {
            get { return progress; }
            set { progress = value; }
        }
        public string Memo
        {
            get { return memo; }
            set { memo = value; }
        }

        public ProgressInfo()
        {
 
        }       
    }

    public class ProgressInfoXml
    {
        public ProgressInfo ParseInfo(string xml)
        {
            ProgressInfo info = new ProgressInfo();
            try
            {
                TypeEnum.CONVERT_STATE status = TypeEnum.CONVERT_STATE.READY;
                string statusStr = null;
                double progress = 0;
                string memo = null;


                // Null or empty input skips parsing and yields READY, 0 and a null memo.
                if (xml != null && xml != string.Empty)
                {
                    System.Xml.Linq.XDocument xmlDoc = System.Xml.Linq.XDocument.Parse(xml);
                    System.Xml.Linq.XElement root = xmlDoc.Element("root");
                    if (root != null)
                    {
                        System.Xml.Linq.XElement statusInfo = root.Element("StatusInfo");
                        if (statusInfo != null)
                        {
                            System.Xml.Linq.XElement statusElement = statusInfo.Element("Status");
                            if (statusElement != null)
                            {
                                statusStr = statusElement.Value;
                            }
                            System.Xml.Linq.XElement progressElement = statusInfo.Element("Progress");
                            if (progressElement != null)
                            {
                                // Parsed with the invariant culture, so "42.5" reads the same on
                                // any machine locale. A bad number is swallowed and leaves
                                // progress at 0, unlike other failures.
                                try { progress = double.Parse(progressElement.Value, System.Globalization.CultureInfo.InvariantCulture); }
                                catch { }
                            }
                            System.Xml.Linq.XElement memoElement = statusInfo.Element("Memo");
                            if (memoElement != null)
                            {
                                memo = memoElement.Value;
                            }
                        }
                    }
                    if (statusStr != null)
                    {
                        // The name match is case-sensitive: "RUNNING" parses but "running" throws.
                        // The outer catch turns that into ERROR with the exception text, and
                        // Progress stays 0.
                        object obj = Enum.Parse(typeof(TypeEnum.CONVERT_STATE), statusStr, false);
                        if (obj != null)
                        {
                            status = (TypeEnum.CONVERT_STATE)obj;
                        }
                    }
                }

                info.Status = status;
                info.Progress = progress;
                // Memo ends up null, not the empty default, when the element is missing.
                info.Memo = memo;
            }
            catch (Exception ex)
            {
                info.Status = TypeEnum.CONVERT_STATE.ERROR;
                info.Memo = ex.Message;
            }
            return info;
        }
    }
}
