/*
 * Stores settings in an XML file, by default Setting.xml in the application's startup folder, and
 * writes a file of default values when none exists. GetCfgValue and SetCfgValue load the whole
 * file on each call and search only two levels: the children of root, then their children. Names
 * are compared case-insensitively, so a nested name such as PasswordChecked is found without its
 * group name. SetCfgValue saves the file back after each change. MD5Encrypt returns the uppercase
 * hex MD5 digest of a UTF-8 string.
 */
using System.Text;

using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Security.Cryptography;

namespace ZenneVio.RenmeVex.Utils
{
    public class ParentControlCfg
    {
        /// <summary>
        /// Shared by all calls. Changing FilePath redirects later reads, writes and default-file
        /// creation.
        /// </summary>
        private static string strFile = Application.StartupPath + @"\Setting.xml";
        public static string FilePath
        {
            get { return strFile; }
            set { strFile = value;}
        }

        /// <summary>
        ///  加密密码
        /// </summary>
        /// <returns>加密后的密文</returns>
        public static string MD5Encrypt(string password)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] s = System.Text.Encoding.UTF8.GetBytes(password);
            byte[] t = md5.ComputeHash(s);
            md5.Clear();
            string pwd = "";
            for (int i = 0; i < t.Length; i++)
            {
                // "X" drops the leading zero for bytes below 16, and PadLeft restores it: 0x0A
                // becomes "A", then "0A". The result is 32 characters long.
                pwd += t[i].ToString("X").PadLeft(2, '0');
            }
            return pwd;
        }

        /// <summary>
        /// Overwrites the file at the current path with defaults. Some settings are grouped under
        /// parent elements (Password, ChildNames, ManagePrint, SoundEffect), and the rest are flat
        /// elements under root. All values are stored as text.
        /// </summary>
        public static void CreatCfgFile()
        {
            XmlDocument document = new XmlDocument();
            string strXml = "";
            strXml += "<?xml version='1.0'?>";
            strXml += "<root>";
            strXml += "</root>";
            document.LoadXml(strXml);

            XmlNode root = document.SelectSingleNode("root");
            XmlElement ePassword = document.CreateElement("Password");
            root.AppendChild(ePassword);

            XmlNode nPassword = document.SelectSingleNode("root").SelectSingleNode("Password");
            XmlElement ePasswordChecked = document.CreateElement("PasswordChecked");
            ePasswordChecked.InnerText = "false";
            nPassword.AppendChild(ePasswordChecked);

            XmlElement ePasswordSave = document.CreateElement("PasswordSave");
            ePasswordSave.InnerText = "";
            nPassword.AppendChild(ePasswordSave);

            XmlElement ePasswordLength = document.CreateElement("PasswordLength");
            ePasswordLength.InnerText = "0";
            nPassword.AppendChild(ePasswordLength);

            XmlElement eChild = document.CreateElement("ChildNames");
            root.AppendChild(eChild);

            XmlNode nChild = document.SelectSingleNode("root").SelectSingleNode("ChildNames");
            XmlElement eChild1 = document.CreateElement("Child1");
            nChild.AppendChild(eChild1);
            XmlElement eChild2 = document.CreateElement("Child2");
            nChild.AppendChild(eChild2);
            XmlElement eChild3 = document.CreateElement("Child3");
            nChild.AppendChild(eChild3);


            XmlElement eManagePrint = document.CreateElement("ManagePrint");
            root.AppendChild(eManagePrint);

            XmlNode nPrint = document.SelectSingleNode("root").SelectSingleNode("ManagePrint");
            XmlElement eManagePrintChecked = document.CreateElement("ManagePrintChecked");
            eManagePrintChecked.InnerText = "true";
            nPrint.AppendChild(eManagePrintChecked);
            XmlElement ePrintsSession = document.CreateElement("PrintsSession");
            ePrintsSession.InnerText = "0";
            nPrint.AppendChild(ePrintsSession);
            XmlElement eUnlimited = document.CreateElement("Unlimited");
            eUnlimited.InnerText = "true";
            nPrint.AppendChild(eUnlimited);


            XmlElement eSoundEffect = document.CreateElement("SoundEffect");
            root.AppendChild(eSoundEffect);

            XmlNode nSoundEffect = document.SelectSingleNode("root").SelectSingleNode("SoundEffect");
            XmlElement eSoundEffectChecked = document.CreateElement("SoundEffectChecked");
            eSoundEffectChecked.InnerText = "true";
            nSoundEffect.AppendChild(eSoundEffectChecked);
            XmlElement eSoundEffectSave = document.CreateElement("SoundEffectSave");
            eSoundEffectSave.InnerText = "50";
            nSoundEffect.AppendChild(eSoundEffectSave);

            XmlElement eSetScreenResolution = document.CreateElement("SetScreenResolution");
            eSetScreenResolution.InnerText = "true";
            root.AppendChild(eSetScreenResolution);


            XmlElement eAutoUpdate = document.CreateElement("AutoUpdate");
            eAutoUpdate.InnerText = "true";
            root.AppendChild(eAutoUpdate);


            XmlElement eErasePhotosAfter = document.CreateElement("ErasePhotosAfter");
            eErasePhotosAfter.InnerText = "false";
            root.AppendChild(eErasePhotosAfter);

            XmlElement eIsPrintSetPortrait = document.CreateElement("IsPrintSetPortrait");
            eIsPrintSetPortrait.InnerText = "true";
            root.AppendChild(eIsPrintSetPortrait);

            XmlElement eHidePhotoAlready = document.CreateElement("HidePhotoAlready");
            eHidePhotoAlready.InnerText = "true";
            root.AppendChild(eHidePhotoAlready);

            XmlElement eAllowSetDesktop = document.CreateElement("AllowSetDesktop");
            eAllowSetDesktop.InnerText = "true";
            root.AppendChild(eAllowSetDesktop);

            XmlElement eSupportMediaFormat = document.CreateElement("SupportMediaFormatForDevice");
            // The value is a pipe-separated list of patterns, while the folder entry below uses
            // the description|pattern pairs of Windows Forms file dialog filters.
            eSupportMediaFormat.InnerText = "*.jpg|*.jpeg";
            root.AppendChild(eSupportMediaFormat);

            XmlElement eSupportMediaFormat_Folder = document.CreateElement("SupportMediaFormatForFolder");
            eSupportMediaFormat_Folder.InnerText = "Images (*.JPG;*JPEG)|*.JPG;*JPEG";
            root.AppendChild(eSupportMediaFormat_Folder);

            document.Save(strFile);
        }

        /// <summary>
        /// A match at the top level ends the search. A nested match only ends the search in its own
        /// group, so the same name in a later group is also set. With no match, nothing is added
        /// and the file is saved unchanged.
        /// </summary>
        public static void SetCfgValue(string strName, string strValue)
        {
            if (!File.Exists(strFile))
            {
                CreatCfgFile();
            }

            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver stops the loader from fetching external DTDs or entities.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(strFile);
            foreach (XmlNode node in xmlDoc.SelectSingleNode("root").ChildNodes)
            {
                if (string.Compare(node.Name, strName, true) != 0)
                {
                    if (node.HasChildNodes)
                    {
                        foreach (XmlNode node2 in node.ChildNodes)
                        {
                            if (string.Compare(node2.Name, strName, true) == 0)
                            {
                                // Setting InnerText replaces any child elements of the matched
                                // node with plain text.
                                node2.InnerText = strValue;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    node.InnerText = strValue;
                    break;
                }
            }
            xmlDoc.Save(strFile);
            xmlDoc = null;
        }

        /// <summary>
        /// Returns the first match in document order. An empty string is returned both when no
        /// element matches and when the value is empty, such as the default PasswordSave.
        /// </summary>
        public static string GetCfgValue(string strName)
        {
            if (!File.Exists(strFile))
            {
                CreatCfgFile();
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(strFile);
            foreach (XmlNode node in xmlDoc.SelectSingleNode("root").ChildNodes)
            {
                if (string.Compare(node.Name, strName, true) != 0)
                {
                    if (node.HasChildNodes)
                    {
                        foreach (XmlNode node2 in node.ChildNodes)
                        {
                            if (string.Compare(node2.Name, strName, true) == 0)
                            {
                                return node2.InnerText;
                            }
                        }
                    }
                }
                else
                {
                    return node.InnerText;
                }
            }
            return string.Empty;
        }
    }
}
