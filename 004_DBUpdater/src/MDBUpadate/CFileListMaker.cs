using System;
using System.Xml;
using System.Collections;
using System.Text;

namespace DBUpdater.MDBUpadate
{
    /// <summary>
    /// Maker filepath to all update scripts
    /// </summary>
    public static class CFileListMaker
    {
        private enum State
        {
            ReadNode=0,
            ReadScriptPath
        }

        /// <summary>
        /// Cheks and makes file list for sql-scripts.
        /// </summary>
        /// <param name="strXmlFileName">Full xml config file name .
        /// With full path for file name.
        /// </param>
        /// <returns>The paths to a file</returns>
        public static string[] CreateFileNameArray(string strXmlFileName)
        {
            // Strips fixed text from each element's markup, so a path comes out cleanly only from
            // the exact form <script path="..." />.
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(strXmlFileName);
            // get all scriptes
            XmlNodeList sqlPath = xmlDoc.GetElementsByTagName("script");
            string[] strScriptPath = new string[sqlPath.Count];
            for(int i=0; i < sqlPath.Count;i++ )
            {
                strScriptPath[i] = sqlPath[i].OuterXml;
                strScriptPath[i] = strScriptPath[i].Replace(@"<script path=""",string.Empty);
                strScriptPath[i] = strScriptPath[i].Replace(@""" />",string.Empty);
            }
            return strScriptPath;
        }

        /// <summary>
        /// Retrun a set of filenames, that are higher then parametr version.
        /// </summary>
        /// <param name="strXmlFileName">Xml config file name. Full path</param>
        /// <param name="strCurrentDBVersion">Start version of dbase</param>
        /// <returns>Set of file names</returns>
        public static string[] CreateFileNameArray(string strXmlFileName, string strCurrentDBVersion)
        {
            // Returns the script paths of every package newer than the current version, in
            // document order rather than version order. The caller runs them in that order, so
            // update.xml must list packages oldest first.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(strXmlFileName);
            // for version and script path
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName("package");

            // get all versions
            string[] strVersion = new string[nodeList.Count];
            for (int i = 0; i < nodeList.Count; i++)
            {
                // A package without a version attribute throws NullReferenceException, which
                // aborts the whole update.
                strVersion[i] = nodeList[i].Attributes["version"].Value;
            }

            // Make version candidates
            ArrayList arlVerCandidates = new ArrayList();
            for (int i = 0; i < nodeList.Count; i++)
            {
                if (CDBVersion.IsNewerVersion(strVersion[i], strCurrentDBVersion))
                    arlVerCandidates.Add(strVersion[i]);
            }

            // Make path candidates
            ArrayList arlPathCandidates = new ArrayList();
            // Each package is tested on its own, so two packages with the same newer version both
            // contribute their scripts.
            for (int i = 0; i < nodeList.Count; i++)
            {
                foreach (string strVerCandidate in arlVerCandidates)
                {
                    if (nodeList[i].Attributes["version"].Value == strVerCandidate)
                    {
                        // InnerXml is the child markup, e.g. <script path="a.sql" /><script
                        // path="b.sql" />, from which ParsePath takes the quoted values.
                        arlPathCandidates.Add(nodeList[i].InnerXml);   
                        break;
                    }
                }
            }
            ArrayList arlFilePath = ParsePath(arlPathCandidates);
            string[] strsFilePath = new string[arlFilePath.Count];
            for (int i = 0; i < arlFilePath.Count; i++)
            {
                strsFilePath[i] = arlFilePath[i].ToString();
            }
            return strsFilePath;
        }

        /// <summary>
        /// Pull out file path from xml node
        /// </summary>
        /// <param name="lstPathArray">List of xml node file path</param>
        /// <returns></returns>
        private static ArrayList ParsePath(ArrayList lstPathArray)
        {
            // Collects the text between each pair of double quotes, so every quoted attribute
            // value in the markup counts as a path, not only path. An unmatched final quote drops
            // its text.
            ArrayList arlParsedPath = new ArrayList();

            for(int i = 0; i < lstPathArray.Count; i++)
            {
                StringBuilder sbFilePath = new StringBuilder();
                State curState = State.ReadNode;
                for(int j = 0; j < lstPathArray[i].ToString().Length; j++)
                {
                    switch(curState)
                    {
                        case State.ReadNode:
                            if(lstPathArray[i].ToString()[j] == '"')
                                curState = State.ReadScriptPath;
                            break;
                        case State.ReadScriptPath:
                            if (lstPathArray[i].ToString()[j] != '"')
                                sbFilePath.Append(lstPathArray[i].ToString()[j]);                            
                            else
                            {
                                curState = State.ReadNode;
                                arlParsedPath.Add(sbFilePath.ToString());
                                sbFilePath.Remove(0, sbFilePath.Length);
                            }
                            break;
                        default:
                            throw new InvalidOperationException();
                    }
                }
            }

            return arlParsedPath;
        }
    }
}
