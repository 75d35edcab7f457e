/*
 * Pulls every tab of a Google spreadsheet through the Sheets API and turns each tab into XML files
 * plus per-language localization text files. DoImport trades a stored refresh token for an access
 * token, lists the tabs, applies Filter, then downloads each accepted tab's cell grid and hands it
 * to ProcessRange. ProcessRange walks the rows in order. The XMLelement column of each row is an
 * opening, leaf or closing ("/name") tag, and the other columns become attributes. Two parallel
 * stacks track open elements and localization key paths. Output goes through the replaceable
 * xmlExporter, jsonExporter and processLocKey delegates, which the DoImport wrappers fill with
 * defaults before running, and the credentials are static, so all Importer instances share them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace com.drarezo.utilities {
    /// <summary>
    /// Container for the shared credentials, preambles, request and string helpers, and sheet
    /// layout constants that the nested Importer reads.
    /// </summary>
    public class GoogleSheetXmlImporter : ScriptableObject
    {

        /// <summary>
        /// One configured import job: the caller sets the public fields after construction, and
        /// DoImport and ProcessRange read them while running.
        /// </summary>
        public class Importer {
            /// <summary>
            /// Nesting depth of a root row; rows at this depth and one below (nesting &lt;= 2) get
            /// IdPrefix on their ids.
            /// </summary>
            private static int BASE_NESTING = 1;

            /// <summary>
            /// Header prefix that marks localization columns; the rest of the header is the
            /// language, so "text en-US" yields "en-US".
            /// </summary>
            public static string LOC_TEXT_PREFIX = "text ";
            /// <summary>
            /// Only languages listed here are written to localization files; other localization
            /// columns are collected but skipped at export.
            /// </summary>
            public static string[] EXPORTED_TRANSLATIONS = { "en-US" };

            public string SheetId;
            /// <summary>
            /// Decides per tab, from its properties, whether to import it; the default accepts
            /// every tab.
            /// </summary>
            public Func<SheetProperties, bool> Filter = s => true;
            /// <summary>
            /// Element name that starts a new XML document: each row with this name flushes the
            /// previous builder, and its id becomes the next file name.
            /// </summary>
            public string RootElement;
            /// <summary>
            /// Element names that open a scope and need a matching "/name" closing row; any other
            /// element is written as a self-closing leaf.
            /// </summary>
            public string[] NestingElements;
            /// <summary>
            /// When true, each XML file goes into its own folder named after the file.
            /// </summary>
            public bool CreateSubfolders;
            /// <summary>
            /// Optional tag wrapped around each whole XML document; null writes the content
            /// unwrapped.
            /// </summary>
            public string WrapperTag;
            /// <summary>
            /// Prepended to the ids of root rows and their direct children, in attributes, key
            /// paths and XML file names.
            /// </summary>
            public string IdPrefix = string.Empty;
            public string ExportDataPath;
            /// <summary>
            /// When null, no localization dictionaries are built, so no localization files are
            /// written.
            /// </summary>
            public string ExportLocPath;

            /// <summary>
            /// When set, localization files are named "prefix-lang" instead of "lang", e.g. prefix
            /// "calls" gives "calls-en-US.txt".
            /// </summary>
            public string MergeFilePrefix;

            // for error tracking
            private long lastProcessedLine;
            /// <summary>
            /// Title of the tab last handed to ProcessRange; it appears in error logs alongside
            /// lastProcessedLine.
            /// </summary>
            private string sheetName;

            /// <summary>
            /// Receives a fresh copy of each localization key's parts before they are joined and
            /// may edit that list in place; the default does nothing.
            /// </summary>
            public Action<List<string>> processLocKey;
            /// <summary>
            /// Writes one XML document given (folder, file name, content); defaults to ExportXml.
            /// </summary>
            public Action<string, string, string> xmlExporter;
            /// <summary>
            /// Writes one localization dictionary given (folder, file name, entries); defaults to
            /// ExportJson.
            /// </summary>
            public Action<string, string, Dictionary<string, object>> jsonExporter;

            /// <summary>
            /// Columns with exactly these header names are never written as attributes.
            /// </summary>
            public string[] ignoredFields = new[] {
                "comment", "comments", "COMMENT", "COMMENTS"
            };

            /// <summary>
            /// Leaf element names dropped from the XML entirely. Opening elements with these names
            /// are still written, and localization text on dropped rows is still collected.
            /// </summary>
            public string[] ignoredElements = new string[]{};

            /// <summary>
            /// Overwrites the shared static credentials with any non-empty values from the
            /// developer config; empty config values leave the earlier ones in place.
            /// </summary>
            public Importer(string exportPath, string sheetId) {
                ExportDataPath = exportPath;
                SheetId = sheetId;
                if(!string.IsNullOrEmpty(Singleton<com.drarezo.operator112.util.Config>.instance.devConfig.webService.googleClientID)) {
                    GoogleSheetXmlImporter.CLIENT_ID = Singleton<com.drarezo.operator112.util.Config>.instance.devConfig.webService.googleClientID;
                }
                if(!string.IsNullOrEmpty(Singleton<com.drarezo.operator112.util.Config>.instance.devConfig.webService.googleSecret)) {
                    GoogleSheetXmlImporter.CLIENT_SECRET = Singleton<com.drarezo.operator112.util.Config>.instance.devConfig.webService.googleSecret;
                }
                if(!string.IsNullOrEmpty(Singleton<com.drarezo.operator112.util.Config>.instance.devConfig.webService.googleRefresh)) {
                    GoogleSheetXmlImporter.REFRESH_TOKEN = Singleton<com.drarezo.operator112.util.Config>.instance.devConfig.webService.googleRefresh;
                }
            }

            /// <summary>
            /// Fills in a default for each delegate left null, then runs the import and logs any
            /// exception with the last row index and tab instead of rethrowing it.
            /// </summary>
            public void DoImportWithNotification() {
                Debug.LogFormat("-- Running importer {0} --", VERSION);
                if (xmlExporter == null) {
                    xmlExporter = ExportXml;
                }
                if (jsonExporter == null) {
                    jsonExporter = ExportJson;
                }
                if (processLocKey == null) {
                    // The default key hook leaves the key parts unchanged.
                    processLocKey = v => {
                    };
                }

                try {
                    DoImport();

                    Debug.Log("Import was done");
                } catch (Exception e) {
                    Debug.LogErrorFormat("Import failed at line {0} in '{1}'!", lastProcessedLine, sheetName);
                    Debug.LogError(e);    
                }
                
            }

            /// <summary>
            /// Runs the same default-filling and guarded import as DoImportWithNotification.
            /// </summary>
            public void DoImportWithoutNotification() {
                Debug.LogFormat("-- Running importer {0} --", VERSION);
                if (xmlExporter == null) {
                    xmlExporter = ExportXml;
                }
                if (jsonExporter == null) {
                    jsonExporter = ExportJson;
                }
                if (processLocKey == null) {
                    processLocKey = v => {
                    };
                }
                
                try {
                    DoImport();

                    Debug.Log("Import was done");
                } catch (Exception e) {
                    Debug.LogErrorFormat("Import failed at line {0} in '{1}'!", lastProcessedLine, sheetName);
                    Debug.LogError(e);    
                }
                
            }

            /// <summary>
            /// Runs synchronously: one token request, one metadata request, then one values request
            /// per accepted tab, each blocking in GetJsonResponse.
            /// </summary>
            void DoImport() { 
                string url;

                // The refresh-token grant exchanges the stored refresh token for an access token,
                // which the requests below send as a Bearer header.
                WWWForm form = new WWWForm();
                form.AddField("client_id", CLIENT_ID);
                form.AddField("client_secret", CLIENT_SECRET);
                form.AddField("refresh_token", REFRESH_TOKEN);
                form.AddField("grant_type", "refresh_token");
                TokenResponse tokenResponse;
                using (UnityWebRequest request = UnityWebRequest.Post("https://accounts.google.com/o/oauth2/token", form)) {
                    tokenResponse = GetJsonResponse<TokenResponse>(request);
                    // Without an access token nothing is fetched; the import ends after a warning
                    // and does not throw.
                    if (tokenResponse.access_token == null) {
                        Debug.LogWarning("No token in response!");
                        return;
                    }
                }

                // The spreadsheet metadata lists every tab with the properties that Filter
                // inspects.
                url = string.Format("https://sheets.googleapis.com/v4/spreadsheets/{0}", SheetId);
                ShreedsheetResponse sheet;
                using (UnityWebRequest www = UnityWebRequest.Get(url)) {
                    www.SetRequestHeader("Content-Type", "application/json");
                    www.SetRequestHeader("Authorization", string.Format("Bearer {0}", tokenResponse.access_token));

                    sheet = GetJsonResponse<ShreedsheetResponse>(www);

                    Debug.LogFormat("Sheet parsed - {0} sheets", sheet.sheets.Length);
                }
                // Each tab is guarded on its own, so a failing tab is logged and the remaining
                // tabs still import.
                foreach (var tab in sheet.sheets) {
                    try {
                        if (!Filter(tab.properties)) {
                            Debug.LogFormat("Skipping sheet {0}", tab.properties.title);
                            continue;
                        }

                        Debug.LogFormat("Importing sheet {0}", tab.properties.title);

                        // Fetches columns A through AA and up to 10000 rows; cells outside that
                        // window are not imported. The title is quoted so tab names with spaces
                        // form a valid range.
                        url = string.Format("https://sheets.googleapis.com/v4/spreadsheets/{0}/values/'{1}'!A1:AA10000", SheetId, tab.properties.title);
                        using (UnityWebRequest www = UnityWebRequest.Get(url)) {
                            www.SetRequestHeader("Content-Type", "application/json");
                            www.SetRequestHeader("Authorization", string.Format("Bearer {0}", tokenResponse.access_token));

                            ShreedsheetRangeResponse response = GetJsonResponse<ShreedsheetRangeResponse>(www);

                            Debug.LogFormat("Sheet range '{0}' parsed", tab.properties.title);

                            // Set before ProcessRange so that its error logs name this tab.
                            sheetName = tab.properties.title;

                            ProcessRange(SheetId, tab.properties.title, response.values);
                            
                            Debug.LogFormat("Sheet range '{0}' done", tab.properties.title);
                        }
                    }
                    catch (Exception e) {
                        Debug.LogErrorFormat("Import failed at line {0} in '{1}'!", lastProcessedLine, sheetName);
                        Debug.LogError(e);    
                    }
                    
                }
            }

            /// <summary>
            /// Turns one tab's grid into output. Row 0 is the header, and every later row is one
            /// element. Elements can be nested, so the tags and key paths depend on the rows above.
            /// Failures are logged here and not rethrown, so the caller's loop moves on to the next
            /// tab.
            /// </summary>
            public void ProcessRange(string sheetId, string tabId, string[][] values) {
                try {
                    bool hasTexten = false;

                    // header converted to standard representation
                    string[] header = values[0].Select(w => w.Trim()).ToArray();

                    // Header lookups are exact and case-sensitive after trimming, and give -1 when
                    // the column is missing.
                    int idxElementName = Array.IndexOf(header, "XMLelement");
                    int idxElementId = Array.IndexOf(header, "id");
                    int idxOperator = Array.IndexOf(header, "operator");
                    int idxTexten = Array.IndexOf(header, "texten");
                    int exportedCnt = 0;

                    // 'text lang' columns
                    int[] idxAllLocs = Enumerable.Range(0, header.Length)
                        .Where(i => header[i].StartsWith(LOC_TEXT_PREFIX)).ToArray();

                    // error checkings
                    if (idxElementName < 0) {
                        Debug.LogWarningFormat("Sheet '{0}' has no 'XMLelement' header", tabId);
                        return;
                    }

                    if (idxElementId < 0) {
                        Debug.LogWarningFormat("Sheet '{0}' has no 'id' header", tabId);
                        return;
                    }

                    // Localization columns become a "texten" attribute only when the tab has an
                    // operator column and no texten column of its own; otherwise they feed only
                    // the localization files.
                    if (idxOperator >= 0 && idxTexten < 0) {
                        hasTexten = true;
                    }

                    // elementIdMap stacks the names of open elements so closing rows can be
                    // matched; locKeyParts stacks their ids, or their names when the id is empty,
                    // for key paths. Both are pushed and popped together.
                    List<string> elementIdMap = new List<string>();
                    List<string> locKeyParts = new List<string>();
                    // File name for the current builder; null when the root row has no id cell.
                    string xmlActiveRoot = null;
                    
                    StringBuilder sb = null;
                    // Per-column dictionaries indexed like header. They persist across root rows,
                    // so all roots in a tab merge into one dictionary per language.
                    Dictionary<string, object>[] jsonObjs = new Dictionary<string, object>[header.Length];
                    // Marks the localization columns that received at least one value, since only
                    // those are exported.
                    bool[] modifiedLocMarks = new bool[header.Length];

                    int nesting = BASE_NESTING;

                    // r is the zero-based row index, so the spreadsheet row number is r+1 because
                    // the range starts at A1.
                    for (int r = 1; r < values.Length; r++) {
                        lastProcessedLine = r;

                        string[] row = values[r];
                        
                        // Rows too short to reach the element column have no element and are
                        // skipped.
                        if (row.Length <= idxElementName) {
                            continue;
                        }

                        string element = row[idxElementName].Trim();

                        // A closing row must name the innermost open element; a mismatch throws
                        // and ends this tab. With no element open, Last() throws
                        // InvalidOperationException instead.
                        if (element.StartsWith("/")) { // closing element
                            string elementId = element.Substring(1);
                            if (elementId != elementIdMap.Last()) {
                                throw new Exception(string.Format("Closing tag mismatch expected={0} got={1}", elementIdMap.Last(), elementId));
                            }
                            nesting--;
                            locKeyParts.RemoveAt(locKeyParts.Count - 1);
                            elementIdMap.RemoveAt(elementIdMap.Count - 1);
                            
                            // The closing tag is indented one level less than the content because
                            // nesting was already decremented; "/name" becomes "</name>".
                            sb.Append(new string(' ', nesting * 2));
                            sb.Append("<" + element + ">\n");

                            // one incident exported 
                            if (nesting == BASE_NESTING + 1) {
                                exportedCnt++;
                            }

                            continue;
                        } else if (element == RootElement) {
                            // A new root flushes the previous document; the root row then falls
                            // through and is written like any other element.
                            if (sb != null) {
                                xmlExporter(ExportDataPath, xmlActiveRoot, sb.ToString());
                            }

                            xmlActiveRoot = idxElementId >= row.Length ? null : IdPrefix + row[idxElementId].Trim();
                            sb = new StringBuilder();
                            sb.Append(XML_PREAMBLE);

                            // Keeps only the last six characters of the sheet id; Math.Max keeps
                            // Substring valid for shorter ids, so a four-character id is used
                            // whole.
                            sb.AppendFormat("<!--   source: {0} -->\n", sheetId.Substring(Math.Max(0, sheetId.Length - 6)));

                            // prepare JSON templates
                            if (ExportLocPath != null) {
                                for (int i = 0; i < jsonObjs.Length; i++) {
                                    if (jsonObjs[i] == null) {
                                        jsonObjs[i] = new Dictionary<string, object>();
                                        jsonObjs[i][JSON_PREAMBLE_KEY] = JSON_PREAMBLE_VAL;
                                        jsonObjs[i]["__SOURCE__"] = sheetId.Substring(Math.Max(0, sheetId.Length - 6));
                                    }
                                }
                            }
                        }

                        // True when the element is not listed in NestingElements, i.e. a
                        // self-closing leaf.
                        bool nestingElement = !NestingElements.Contains(element);
                        bool excludedElement = ignoredElements.Contains(element);

                        // The start tag is written unless the row is a leaf listed in
                        // ignoredElements.
                        if (!excludedElement || !nestingElement) {
                            // Rows before the first root row have no builder, so the first written
                            // element row must be the root element.
                            sb.Append(new string(' ', nesting * 2));
                            sb.Append("<" + element + " ");

                            bool textenWritten = false;
                            // Stops at the shorter of header and row, since columns past the row
                            // end have no value and columns past the header have no attribute
                            // name.
                            for (int i = 0; i < Math.Min(header.Length, row.Length); i++) {
                                string attr = header[i];
                                string value = row[i];

                                if (i == idxElementName) {         // only for element name
                                    continue;
                                }
                                
                                if (!hasTexten && idxAllLocs.Contains(i)) {           // skip loc value if not supported
                                    continue;
                                }

                                if (IsEmpty(row[i])) {
                                    continue;
                                }

                                if (ignoredFields.Contains(attr)) {     // skip some attributes if ignored
                                    continue;
                                }

                                // Only the first non-empty localization column, in column order,
                                // becomes texten; e.g. with "text en-US" empty and "text de"
                                // filled, the de text is used.
                                if (idxAllLocs.Contains(i)) {     // loc values are merged to 'texten'
                                    if (textenWritten) {
                                        continue;
                                    }
                                    textenWritten = true;
                                    attr = "texten";
                                }

                                // Ids at the top two levels get IdPrefix, matching the key paths
                                // and file names.
                                if (i == idxElementId && nesting <= BASE_NESTING + 1) {
                                    value = IdPrefix + row[i];
                                }

                                // Escape converts XML special characters in the value; attribute
                                // names come straight from the header.
                                sb.AppendFormat("{0}=\"{1}\" ", attr, System.Security.SecurityElement.Escape(value));
                            }
                        }

                        // Leaf rows self-close. Excluded leaves wrote no start tag, so nothing is
                        // closed for them.
                        if (nestingElement) {
                            if (!excludedElement) {
                                sb.Append(" />\n");    
                            }
                        } else {
                            // Without an id, the element name is pushed as this scope's key part.
                            if (idxElementId >= row.Length || IsEmpty(row[idxElementId])) {
                                elementIdMap.Add(row[idxElementName]);
                                locKeyParts.Add(row[idxElementName]);
                            } else {
                                string elementId;
                                if (nesting <= BASE_NESTING + 1) {
                                    elementId = IdPrefix + row[idxElementId];
                                } else {
                                    elementId = row[idxElementId];
                                }
                                elementIdMap.Add(row[idxElementName]);
                                locKeyParts.Add(elementId);
                            }

                            // Children are indented one level deeper. Once nesting passes 2, their
                            // ids no longer get IdPrefix.
                            nesting++;

                            sb.Append(" >\n");
                        }

                        // Texten is merged from all available 'text ...' columns, wrapped with {} json objects
                        foreach (int idx in idxAllLocs) {
                            var jsonObj = jsonObjs[idx];

                            // Only non-empty cells count, and only when the dictionaries exist,
                            // which requires ExportLocPath.
                            if (jsonObj != null && idx < row.Length && !IsEmpty(row[idx].Trim())
                                ) {

                                // parsed element id
                                string elementId = idxElementId >= row.Length ? null : row[idxElementId];
                                if (!IsEmpty(elementId)) {
                                    if (nesting <= BASE_NESTING + 1) {
                                        elementId = IdPrefix + elementId;
                                    } else {
                                        elementId = row[idxElementId];
                                    }
                                } else {
                                    elementId = row[idxElementName];
                                }

                                // The key is the ancestors' parts plus this row's id, e.g. open
                                // parts "inc_a" and "scene" with leaf id "d1" give
                                // "inc_a.scene.d1". Null parts are dropped, each part is trimmed,
                                // and a later row with the same key overwrites the earlier one.
                                var keyParts = locKeyParts.ToList();
                                keyParts.Add(elementId);
                                processLocKey(keyParts);

                                // full loc key for localization
                                string locKey = String.Join(".", keyParts.Where(f => f != null).Select(FixKeyFormat).ToArray());
                                jsonObj[locKey] = row[idx];

                                modifiedLocMarks[idx] = true;
                            }
                        }

                    }

                    // always export final xml with the trailing details
                    if (sb != null) {
                        Debug.LogFormat("Imported {0} items", exportedCnt);
                        // Flushes the last document, which no following root row would otherwise
                        // write.
                        xmlExporter(ExportDataPath, xmlActiveRoot, sb.ToString());

                        exportedCnt = 0;
                    }

                    // export json dictionaries
                    foreach (int idx in idxAllLocs) {
                        var jsonObj = jsonObjs[idx];

                        if (modifiedLocMarks[idx]) {
                            string colHeaderValue = header[idx];
                            // E.g. header "text en-US" gives lang "en-US".
                            string lang = colHeaderValue.Substring(LOC_TEXT_PREFIX.Length);

                            // only certain languages are supported
                            if (!EXPORTED_TRANSLATIONS.Contains(lang)) {
                                continue;
                            }

                            string exportFileName = (!string.IsNullOrEmpty(MergeFilePrefix) ? MergeFilePrefix + "-" + lang : lang);
                            string exportPath = ExportLocPath + "/" + exportFileName;
                            string exportFilePath = exportPath + ".txt";
                            Dictionary<string, object> jsonLoadedObj = new Dictionary<string, object>();

                            // also load existing values for merging
                            if (File.Exists(exportFilePath)) {
                                string jsonContents;
                                using (StreamReader stream = new StreamReader(exportFilePath)) {
                                    jsonContents = stream.ReadToEnd();
                                    stream.Close();
                                }

                                try {
                                    jsonLoadedObj = (Dictionary<string, object>)LocalizationEditor.Json.Deserialize(jsonContents);
                                } catch (Exception ex) {
                                    Debug.LogErrorFormat("Error loading dict for {0}", colHeaderValue);
                                    throw ex;
                                }
                                
                                // An unreadable file is treated as empty, so the rewrite keeps
                                // only this run's keys.
                                if (jsonLoadedObj == null)
                                {
                                    Debug.LogWarningFormat("Could not read localization file at {0}", exportFilePath);                                    
                                    jsonLoadedObj = new Dictionary<string, object>();
                                }
                            } else {
                                // With no file yet, the folder and an empty file are created, and
                                // jsonExporter then writes the merged content over it.
                                Directory.CreateDirectory(ExportLocPath);
                                File.Create(exportFilePath).Dispose();
                            }
                            
                            foreach (string newKey in jsonObj.Keys) {
                                jsonLoadedObj[newKey] = jsonObj[newKey];
                            }

                            // Runs once per tab, so the same file is rewritten after each tab with
                            // everything merged so far.
                            jsonExporter(ExportLocPath, exportFileName, jsonLoadedObj);
                        }
                    }
                }
                catch (Exception e) {
                    Debug.LogErrorFormat("Import failed at line {0} in '{1}'!", lastProcessedLine, sheetName);
                    Debug.LogError(e);    
                }
            }

            // trims unnecessary spaces
            string FixKeyFormat(string key) {
                return key.Trim();
            }

            /// <summary>
            /// With CreateSubfolders on, "name" is written to "path/name/name.xml", otherwise to
            /// "path/name.xml"; the folder is created if missing, and an existing file is
            /// overwritten.
            /// </summary>
            void ExportXml(string exportPath, string fileName, string xml) {
                var xmlWrapped = (WrapperTag == null ? xml :string.Format("<{0}>\n{1}\n</{0}>\n", WrapperTag, xml));

                string file;
                string filePath;
                if (CreateSubfolders) {
                    file = exportPath + "/" + fileName;
                    filePath = file + "/" + fileName + ".xml";
                } else {
                    file = exportPath;
                    filePath = file + "/" + fileName + ".xml";
                }

                if (!Directory.Exists(file)) {
                    Directory.CreateDirectory(file);
                }

                File.WriteAllText(filePath, xmlWrapped);
            }

            /// <summary>
            /// Writes a flat object, one entry per line, in dictionary enumeration order. String
            /// values are escaped with EscapeLoc, keys are written raw, and non-string values are
            /// written through their string form inside quotes.
            /// </summary>
            void ExportJson(string exportPath, string fileName, Dictionary<string, object> jsonObj) {
                string file = exportPath;
                string filePath = file + "/" + fileName + ".txt";

                if (!Directory.Exists(file)) {
                    Directory.CreateDirectory(file);
                }

                using (StreamWriter outputFile = new StreamWriter(filePath)) {
                    outputFile.WriteLine("{");
                    bool first = true;
                    foreach (string key in jsonObj.Keys) {
                        object val = jsonObj[key];

                        if (val is string) {
                            val = EscapeLoc((string)val);
                        }
                        outputFile.Write(string.Format("{0}  \"{1}\": \"{2}\"", first ? string.Empty : ",\n", key, val));
                        first = false;
                    }
                    outputFile.WriteLine("\n}");
                }
            }
        }

        /// <summary>
        /// Logged at the start of every import run.
        /// </summary>
        public static string VERSION = "v0.22";

        /// <summary>
        /// Shared by all importers; these stay empty until an Importer constructor copies non-empty
        /// config values into them.
        /// </summary>
        private static string CLIENT_ID = string.Empty;
        private static string CLIENT_SECRET = string.Empty;
        private static string REFRESH_TOKEN = string.Empty;

        // preambles used for import
        private static string XML_PREAMBLE = "<!-- DO NOT MODIFY THIS FILE DIRECTLY, imported by SheetXmlImporter -->\n";
        /// <summary>
        /// Marker entry placed first in each new localization dictionary.
        /// </summary>
        private static string JSON_PREAMBLE_KEY = "__COMMENT__";
        private static string JSON_PREAMBLE_VAL = "AUTOGENERATED FILE! DO NOT MODIFY!";

        /// <summary>
        /// Blocks the calling thread in a spin loop until the request finishes. A network or HTTP
        /// error throws with the request's error text; otherwise the body is parsed into T.
        /// </summary>
        public static T GetJsonResponse<T>(UnityWebRequest www) {
            www.SendWebRequest();

            while (!www.isDone) {
                // wait
            }

            if (www.isNetworkError || www.isHttpError) {
                Debug.Log(www.error);

                throw new Exception(www.error);
            } else {
                if (!www.isDone) {
                    Debug.LogWarning("Not downloaded sheet yet!");
                    throw new Exception("Not downloaded sheet yet!");
                }
                Debug.Log("Request complete!");
                return Serializer.ParseObjectGraph<T>(www.downloadHandler.text);
            }
        }

        /// <summary>
        /// Backslashes are doubled first so the escapes added afterwards are not doubled again.
        /// Carriage returns are dropped, newlines become \n and quotes become \", so "a" CRLF "b"
        /// gives a\nb.
        /// </summary>
        public static string EscapeLoc(string s) {
            return s.Replace("\\", "\\\\").Replace("\r", System.String.Empty).Replace("\n", "\\n").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Null, empty and whitespace-only strings all count as empty, e.g. "  " does.
        /// </summary>
        public static bool IsEmpty(string s) {
            if (s == null) {
                return true;
            }

            if (string.IsNullOrEmpty(s.Trim())) {
                return true;
            }

            return false;
        }

        public static readonly string CALLS_112_SHEET_ID = string.Empty;
        public static readonly string PLAYGROUND_SHEET_ID = string.Empty;
        public static readonly string INCIDENTS_SHEET_ID = string.Empty;
        public static readonly string MAILS_SHEET_ID = string.Empty;
        public static readonly string TEXT_CONTENT_SHEET_ID = string.Empty;

        public static readonly string INCIDENTS_ROOT_ELEMENT = "incidentTypes";
        /// <summary>
        /// The root itself is listed, so it opens a scope and its sheet needs a closing
        /// "/incidentTypes" row.
        /// </summary>
        public static readonly string[] INCIDENTS_NESTING_ELEMENTS = { INCIDENTS_ROOT_ELEMENT, "incident", "scene", "dialog", "aar" };
        public static readonly string[] INCIDENTS_NOTEXPORTED_ELEMENTS = { "description" };

        public static readonly string CALLS_ROOT_ELEMENT = "incident";
        /// <summary>
        /// Same scheme for call sheets, where each incident row starts its own XML file.
        /// </summary>
        public static readonly string[] CALLS_NESTING_ELEMENTS = { CALLS_ROOT_ELEMENT, "scene", "dialog", "aar" };

        public static readonly string TEXT_CONTENT_ROOT_ELEMENT = "text";
        /// <summary>
        /// Text content layout: a "text" root with section scopes beneath it.
        /// </summary>
        public static readonly string[] TEXT_CONTENT_NESTING_ELEMENTS = { TEXT_CONTENT_ROOT_ELEMENT, "names", "descriptions", "descriptionsMobie", "radio", "aar"};

        /// <summary>
        /// Folders under the StreamingAssets path, resolved once when these statics are
        /// initialized.
        /// </summary>
        public static readonly string CALLS_EXPORT_PATH = Application.streamingAssetsPath + "/Calls";
        
        public static readonly string CALLS_911_EXPORT_PATH = Application.streamingAssetsPath + "/Calls_911";

        public static readonly string INCIDENTS_EXPORT_PATH = Application.streamingAssetsPath + "/Incidents";
        public static readonly string MAILS_EXPORT_PATH = Application.streamingAssetsPath + "/Mails";
        public static readonly string TEXT_CONTENT_EXPORT_PATH = Application.streamingAssetsPath + "/Text";
        public static readonly string CONFIG_CONTENT_EXPORT_PATH = Application.streamingAssetsPath + "/Config";

    }
}
