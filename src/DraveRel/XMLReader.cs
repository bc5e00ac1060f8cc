using System;
using System.Net;
using System.Xml;

namespace DraveRel
{
    /// <summary>
    /// Reads a .dcf file into an AccessControl: root AccessControl with Protocol, IpAddress,
    /// Port, UserName, Password, DoorAddress, CommandNumber, Auth and one Command per command, in
    /// order.
    /// </summary>
    public static class XMLReader
    {
        /// <summary>
        /// Fills accessControl from the file at its FilePath. A file that cannot be read is
        /// logged and leaves the AccessControl unparsed (InfoParsed false).
        /// </summary>
        internal static void Parse(AccessControl accessControl)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(accessControl.FilePath);
                XmlElement root = doc.DocumentElement;
                if (root == null || root.Name != "AccessControl")
                {
                    throw new XmlException("the root element is not AccessControl");
                }
                accessControl.Commands.Clear();
                foreach (XmlNode node in root.ChildNodes)
                {
                    if (node.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    string text = node.InnerText;
                    switch (node.Name)
                    {
                        case "Protocol":
                            accessControl.Protocol = text.Trim().ToUpperInvariant();
                            break;
                        case "IpAddress":
                            accessControl.IpAddress = IPAddress.Parse(text.Trim());
                            break;
                        case "Port":
                            accessControl.Port = int.Parse(text.Trim());
                            break;
                        case "UserName":
                            accessControl.UserName = text.Trim();
                            break;
                        case "Password":
                            accessControl.Password = text.Trim();
                            break;
                        case "DoorAddress":
                            accessControl.DoorAddress = text.Trim();
                            break;
                        case "CommandNumber":
                            accessControl.CommandNumber = text.Trim();
                            break;
                        case "Auth":
                            // Auth and Command texts are kept as written, line ends included.
                            accessControl.Auth = text;
                            break;
                        case "Command":
                            accessControl.Commands.Add(text);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteMessage("Error reading access control file \"" + accessControl.FilePath + "\": " + ex.Message);
            }
        }
    }
}
