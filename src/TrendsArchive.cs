/*
 * Lists and serves trend archive files from a directory, exposing them through the two interfaces
 * it implements. Both GetArchiveScheme and GetTrendData first pass the data source string through
 * GetDataSourcePath, which hands strings containing '%' to a native DLL for translation.
 * GetArchiveScheme builds an XML listing of matching zip files, and each listed TrendObjectName is
 * the trendId that GetTrendData expects. Init and Done do nothing and return true. Returning null
 * from InitializeLifetimeService gives remoting instances no lease expiry.
 */
using System;
using TrendsArchiveAccess;

using System.Runtime.InteropServices;
using System.IO;
using System.Security;



namespace TrendsArchive
{
    public class TrendsArchive : MarshalByRefObject, ITrendsArchiveControl, ITrendsArchive
    {
        /// <summary>
        /// Shared by all instances and incremented in the constructor, so instances receive ids 1,
        /// 2, 3 in construction order.
        /// </summary>
        private static int gCount = 0;
        private int iId;


        public TrendsArchive()
        {
            iId = ++gCount;
        }

        bool ITrendsArchiveControl.Init()
        {
            return true;
        }

       
        bool ITrendsArchiveControl.Done()
        {
            return true;
        }

        /// <summary>
        /// Returns false only when path resolution fails; a missing directory still returns true,
        /// with an Error document in archiveScheme.
        /// </summary>
        bool ITrendsArchive.GetArchiveScheme(string dataSource, out string archiveScheme)
        {

            archiveScheme = "";

            string sError = "";

            string sResult = "<?xml version='1.0' encoding='windows-1251' ?>";
            sResult += "<TrendsArchive format='linear'>";

            string sPath;
            if (!GetDataSourcePath(dataSource, out sPath))
            {
                return false;
            }

            if (Directory.Exists(sPath))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(sPath);
                FileInfo[] aFilesInfo = dirInfo.GetFiles();

                sResult += "<Trends>";
                foreach (FileInfo fileInfo in aFilesInfo)
                {
                    string sFileName = fileInfo.Name.ToLower();
                    // The name is lowercased first, so matching ignores case and every emitted
                    // field is lowercase.
                    if (sFileName.StartsWith("tnd24") && sFileName.EndsWith(".zip"))
                    {
                        string[] aFileNameParts = sFileName.Split('.');

                        // Requires exactly one dot, so a name like "tnd24_a.b.zip" is skipped.
                        if (aFileNameParts.Length == 2)
                        {
                            // Escaping happens before the split, so every field built from the
                            // name can be placed in the XML text as is.
                            string sFileNameNoExt = SecurityElement.Escape(aFileNameParts[0]);

                            string[] aNameParts = sFileNameNoExt.Split('_');
                            // Example: "tnd24_srv_a_d1_h2_m3" has 6 parts, giving prefix "tnd24",
                            // server "srv_a", date "d1", hour "h2", machine "m3" and TrendName
                            // "m3:d1,h2". The last three parts are fixed and the server takes
                            // whatever lies between, so it may itself contain underscores.
                            if (aNameParts.Length >= 5)
                            {
                                string sPrefix = aNameParts[0];
                                string sServer = "";
                                int i;
                                for (i = 1; i < aNameParts.Length - 3; i++)
                                {
                                    if (sServer.Length > 0)
                                    {
                                        sServer += "_";
                                    }
                                    sServer += aNameParts[i];
                                }

                                string sDate = aNameParts[aNameParts.Length - 3];
                                string sHour = aNameParts[aNameParts.Length - 2];
                                string sMachine = aNameParts[aNameParts.Length - 1];                                
                                string sTrendName = sMachine + ":" + sDate + "," + sHour;

                                string sTrendObjectName = sFileNameNoExt;

                                sResult += "<Trend>";
                                sResult += "<Prefix>" + sPrefix + "</Prefix>";
                                sResult += "<Server>" + sServer + "</Server>";
                                sResult += "<Date>" + sDate + "</Date>";
                                sResult += "<Hour>" + sHour + "</Hour>";
                                sResult += "<Machine>" + sMachine + "</Machine>";
                                sResult += "<TrendName>" + sTrendName + "</TrendName>";
                                sResult += "<TrendObjectName>" + sTrendObjectName + "</TrendObjectName>";
                                sResult += "</Trend>";
                            }
                        }
                    }
                }

                sResult += "</Trends>";
            }
            else
            {
                // The path is escaped because it goes inside the Error element.
                sError = SecurityElement.Escape("Path not exists [" + sPath + "]");
            }

            sResult += "</TrendsArchive>";

            // On error, the partial listing is dropped and only the Error document is returned.
            archiveScheme = sError.Length > 0 ? "<?xml version='1.0' encoding='windows-1251' ?><Error>" + sError + "</Error>" : sResult;

            return true;
        }

        bool ITrendsArchive.GetTrendData(string dataSource, string trendId, out byte[] trendData)
        {
            trendData = null;

            string sPath;
            if (!GetDataSourcePath(dataSource, out sPath))
            {
                return false;
            }

            // trendId is the file name without ".zip", as given by TrendObjectName in the scheme.
            string sFileName = sPath + "\\" + trendId + ".zip";

            // The trailing separator is added before normalizing, so a sibling such as "dir2" does
            // not pass the prefix check against "dir". Any trendId that resolves outside the
            // directory returns false.
            string sBaseFullPath = Path.GetFullPath(sPath + "\\");
            string sFileFullPath = Path.GetFullPath(sFileName);
            if (!sFileFullPath.StartsWith(sBaseFullPath, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            try
            {
                // Any read failure returns false and leaves trendData null.
                trendData = File.ReadAllBytes(sFileFullPath);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private bool GetDataSourcePath(string dataSource, out string dataSourcePath)
        {
            // A string without '%' is used unchanged as the path.
            dataSourcePath = dataSource;
            // Resolve environment variable in dataSource
            if (dataSourcePath.Contains("%"))
            {
                try
                {
                    if (!global::SDKO2Utils.TranslateSDKO2Path(dataSourcePath, out dataSourcePath))
                    {
                        // Not variable or variable not resolved
                        return false;
                    }
                }
                catch (Exception)
                {
                    // An exception from the native call, such as a missing DLL, is treated the
                    // same as a failed translation.
                    return false;
                }
            }

            return true;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}

class SDKO2Utils
{
    /// <summary>
    /// The path is marshalled as UTF-16 and the translated path comes back through the out
    /// parameter.
    /// </summary>
    [DllImport(@"sdko2pathesDL.dll", EntryPoint = "TranslateSDKO2Path", CharSet = CharSet.Unicode)]
    public static extern bool TranslateSDKO2Path(string sourcePath, out string resultPath);
}
