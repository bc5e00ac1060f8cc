/*
 * Holds the application's user preferences, starting from defaults set in the constructor.
 * ReadPreferences overlays those defaults with values found in an XML file under a
 * DraveRelPreferences root element. SavePreferences writes the same element names back, so a saved
 * file reads back into the same values. Saving only happens when Finder.IsAdminUser returns true.
 * StartAutomatically is not read or written by either method, so its value lives only in memory
 * and starts as false.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
 

namespace ObleNex.DraveRel
{
    /// <summary>
    /// Defines and stores all user preferences
    /// </summary>
    public class UserPreferences
    {

        /// <summary>
        /// The constructor's default timeout; a value of 0 read from the file is replaced with 5,
        /// not with this constant.
        /// </summary>
        public const int DefaultPopupTimeoutSeconds = 300;

        /// <summary>
        /// Starts as "Default" and is replaced only by a ClientID element in the preferences file
        /// or by the setter.
        /// </summary>
        private string clientID;

        private bool isFirstRun;

        private bool startAutomatically;

        private bool passwordRequiredOnRelease;

        private bool enableTalk;

        private bool enableListen;

        private bool windowOnFocus;

        private bool enableNotification;

        /// <summary>
        /// Read from the file as an integer, so it can be any value Convert.ToInt32 accepts,
        /// including a negative one.
        /// </summary>
        private int popupTimeOutSeconds;


        /// <summary>
        /// Assign Default preference values
        /// </summary>
        public UserPreferences()
        {
            clientID = "Default";
            isFirstRun = true;
            passwordRequiredOnRelease = false;
            enableTalk = true;
            enableListen = true;
            windowOnFocus = true;
            enableNotification = true;
            popupTimeOutSeconds = DefaultPopupTimeoutSeconds;
        }

        /// <summary>
        /// The unique ID that identifies this machine. Cameras will have a notion of white and black listed machine IDs
        /// </summary>
        public string ClientID
        {
            get { return this.clientID; }
            set { this.clientID = value; }
        }

        /// <summary>
        /// Indicates if DraveRel is being run for the first time
        /// </summary>
        public bool IsFirstRun
        {
            get { return this.isFirstRun; }
            set { this.isFirstRun = value; }
        }

        /// <summary>
        /// If true then DraveRel will automatically start on computer boot up
        /// </summary>
        public bool StartAutomatically
        {
            get { return this.startAutomatically; }
            set { this.startAutomatically = value; }
        }

        /// <summary>
        /// Device releasing - The user will need to supply password.
        /// </summary>
        public bool PasswordRequiredOnRelease
        {
            get { return this.passwordRequiredOnRelease; }
            set { this.passwordRequiredOnRelease = value; }
        }

        /// <summary>
        /// 2-way Talk with visitor at device
        /// </summary>
        public bool EnableTalk
        {
            get { return this.enableTalk; }
            set { this.enableTalk = value; }
        }

        /// <summary>
        /// Listen to audio only, no feedback through device
        /// </summary>
        public bool EnableListen
        {
            get { return this.enableListen; }
            set { this.enableListen = value; }
        }

        /// <summary>
        /// DraveRel window will be displyed on top of other applications of an inbound call
        /// </summary>
        public bool WindowOnFocus
        {
            get { return this.windowOnFocus; }
            set { this.windowOnFocus = value; }
        }

        /// <summary>
        /// Enables or disables all notification popups
        /// </summary>
        public bool EnableNotification
        {
            get { return this.enableNotification; }
            set { this.enableNotification = value; }
        }

        /// <summary>
        /// Value in seconds representing when notifications for a device will raise again
        /// </summary>
        public int PopupTimeOutSeconds
        {
            get { return this.popupTimeOutSeconds; }
            set { this.popupTimeOutSeconds = value; }
        }

        /// <summary>
        /// Read COnfiguration for XML file
        /// </summary>
        /// <param name="preferencesFile"></param>
        public void ReadPreferences(string preferencesFile)
        {
            // A missing file leaves every field at its current value, which is the constructor
            // defaults on a fresh instance.
            if (!File.Exists(preferencesFile))
                return;

            StreamReader sr = null;
            try
            {
                sr = new StreamReader(preferencesFile);
                XmlDocument doc = new XmlDocument();
                // With no resolver, the document loads without fetching any external resource it
                // references.
                doc.XmlResolver = null;
                doc.Load(sr);
                XPathNavigator nav = doc.CreateNavigator();
                if (nav == null)
                    return;

                XPathNodeIterator nodeIter;
                // Every element is optional and only the first match is used; an absent element
                // leaves its field unchanged.
                nodeIter = nav.Select("DraveRelPreferences/ClientID");
                if (nodeIter.MoveNext())
                {
                    clientID = nodeIter.Current.Value;
                }
                nodeIter = nav.Select("DraveRelPreferences/PasswordOnDoorRelease");
                if (nodeIter.MoveNext())
                {
                    // Boolean.Parse accepts only true or false, so any other text throws and is
                    // handled by the catch below.
                    passwordRequiredOnRelease = Boolean.Parse(nodeIter.Current.Value.ToLowerInvariant());
                }
                nodeIter = nav.Select("DraveRelPreferences/FirstRun");
                if (nodeIter.MoveNext())
                {
                    isFirstRun = Boolean.Parse(nodeIter.Current.Value.ToLowerInvariant());
                }
                nodeIter = nav.Select("DraveRelPreferences/EnableTalk");
                if (nodeIter.MoveNext())
                {
                    enableTalk = Boolean.Parse(nodeIter.Current.Value.ToLowerInvariant());
                }
                nodeIter = nav.Select("DraveRelPreferences/EnableListen");
                if (nodeIter.MoveNext())
                {
                    enableListen = Boolean.Parse(nodeIter.Current.Value.ToLowerInvariant());
                }
                nodeIter = nav.Select("DraveRelPreferences/WindowOnFocus");
                if (nodeIter.MoveNext())
                {
                    windowOnFocus = Boolean.Parse(nodeIter.Current.Value.ToLowerInvariant());
                }

                nodeIter = nav.Select("DraveRelPreferences/EnableNotification");
                if (nodeIter.MoveNext())
                {
                    enableNotification = Boolean.Parse(nodeIter.Current.Value.ToLowerInvariant());
                }

                // Elements are read in this fixed order, so if an earlier value fails to parse,
                // this one and every one after it keep their previous values.
                nodeIter = nav.Select("DraveRelPreferences/PopupTimeoutSeconds");
                if (nodeIter.MoveNext())
                {
                    // A non-numeric value throws FormatException here and the field keeps its
                    // earlier value.
                    popupTimeOutSeconds = Convert.ToInt32(nodeIter.Current.Value);
                    // A zero in the file is treated as 5 seconds, so for example an element
                    // containing 0 yields a timeout of 5.
                    if (popupTimeOutSeconds == 0)
                    {
                        popupTimeOutSeconds = 5;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any load or parse failure is only logged; fields assigned before the failure
                // keep their new values.
                global::DraveRel.Logger.WriteMessage("Erro parsing preferences: " + ex.Message + ", " + ex.StackTrace);
            }
            finally
            {
                // The reader is closed on every path, including the early return when no navigator
                // is created.
                if (sr != null)
                    sr.Close();
            }
        }

        /// <summary>
        /// SAVE Settings to XML file
        /// </summary>
        /// <param name="preferencesFile"></param>
        public void SavePreferences(string preferencesFile)
        {
            // Users who are not administrators get a silent return, so no file is created or
            // overwritten for them.
            if (!ObleNex.DraveRel.UI.Finder.IsAdminUser())
                return;

            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;

            // XmlWriter.Create replaces any existing file at this path.
            using (XmlWriter xmlWriter = XmlWriter.Create(preferencesFile, writerSettings))
            {
                if (xmlWriter != null)
                {
                    xmlWriter.WriteStartElement("DraveRelPreferences");
                    xmlWriter.WriteStartElement("ClientID");
                    xmlWriter.WriteValue(clientID);
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("PasswordOnDoorRelease");
                    // WriteValue writes booleans as "true" or "false", which Boolean.Parse in
                    // ReadPreferences accepts.
                    xmlWriter.WriteValue(passwordRequiredOnRelease);
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("FirstRun");
                    xmlWriter.WriteValue(isFirstRun);
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("EnableTalk");
                    xmlWriter.WriteValue(enableTalk);
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("EnableListen");
                    xmlWriter.WriteValue(enableListen);
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("WindowOnFocus");
                    xmlWriter.WriteValue(windowOnFocus);
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("EnableNotification");
                    xmlWriter.WriteValue(enableNotification);
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement("PopupTimeoutSeconds");
                    xmlWriter.WriteValue(popupTimeOutSeconds);
                    xmlWriter.WriteEndElement();
                    // Closes the DraveRelPreferences root; the nested elements use the same names
                    // as the paths ReadPreferences selects.
                    xmlWriter.WriteEndElement();
                }
            }

        }
    }
}
