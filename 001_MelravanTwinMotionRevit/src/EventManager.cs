using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Events;

namespace Melravan.TwinMotion.Revit
{
    public class EventManager : IExternalEventHandler
    {
        public enum DocChangeType
        {
            eAdded,
            eModified,
            eDeleted,
        };

        /// <summary>
        /// Per-document change history keyed by PathName. Each element id holds only its latest
        /// change type, so the map is a net state since the last flush, not a log.
        /// </summary>
        private static Dictionary<string, Dictionary<int, DocChangeType>> g_tDocHistDict = new Dictionary<string, Dictionary<int, DocChangeType>>();
        /// <summary>
        /// Each path's value is fixed by the first GetOrAddDocumentVersion call and dropped only by
        /// a flush with erase.
        /// </summary>
        private static Dictionary<string,long> g_tDocReadOnSaveMap = new Dictionary<string,long>();
        private bool m_bEventRegistered = false;
        
        public bool EventRegistered
        {
            get { return m_bEventRegistered; }
            set { m_bEventRegistered = value; }
        }

        /// <summary>
        /// Retrieves the read on save field, storing the given value
        /// if the document has none yet
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="type">Value stored and returned when the document has no read on save field yet</param>
        internal static long GetOrAddDocumentVersion(Document doc, long type)
        {
            long readOnSave;

            if (g_tDocReadOnSaveMap.TryGetValue(doc.PathName, out readOnSave) == false)
            {
                readOnSave = type;
                g_tDocReadOnSaveMap.Add(doc.PathName, readOnSave);
            }
            
            return readOnSave;
        }

        /// <summary>
        /// Checks if a document has a history
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static bool DocumentHasHistory(Document doc)
        {
            if (FindHistoryDict(doc) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns modified and add element ids as a static hashset.
        /// </summary>
        /// <param name="a_tDoc"></param>
        /// <returns></returns>
        private static HashSet<int> ConvertDictToHashSet(Document a_tDoc)
        {
            // Convert the history to a set since reading it from the real
            // history map goes through 2 dictionnaries and that's not great
            // for performances.
            HashSet<int> tHashHist = new HashSet<int>();

            // Deleted entries are left out. With no history the result is an empty set.
            Dictionary<int, DocChangeType> tDocChangeMap = FindHistoryDict(a_tDoc);
            if (tDocChangeMap != null)
            {
                tHashHist = new HashSet<int>();
                foreach (var kvp in tDocChangeMap)
                {
                    if (kvp.Value != DocChangeType.eDeleted)
                    {
                        tHashHist.Add(kvp.Key);
                    }
                }
            }

            return tHashHist;
        }


        /// <summary>
        /// Flushes the document history, this must always be called on
        /// the opening of a new document.
        /// </summary>
        /// <param name="a_tDoc"></param>
        public static void FlushDocumentHistory(Document a_tDoc, bool a_bErase = false)
        {
            Dictionary<int, DocChangeType> tDocChangeMap;

            // Find the history dictionnary in the files changes hash map
            tDocChangeMap = FindHistoryDict(a_tDoc);
            if (tDocChangeMap != null)
            {
                // We already have an existing doc, clean it
                tDocChangeMap.Clear();

                if (a_bErase)
                {
                    g_tDocHistDict.Remove(a_tDoc.PathName);
                }
            }
            else 
            {
                if (a_bErase == false) 
                {
                    // We don't have a doc, add a fresh one and add it to
                    // the mapping.
                    tDocChangeMap = new Dictionary<int, DocChangeType>();
                    g_tDocHistDict.Add(a_tDoc.PathName, tDocChangeMap);
                    
                }
            }

            // The read-on-save value survives a plain flush and is dropped only when erasing.
            if (g_tDocReadOnSaveMap.ContainsKey(a_tDoc.PathName) && a_bErase)
            {
                g_tDocReadOnSaveMap.Remove(a_tDoc.PathName);
            }
        }

        
        /// <summary>
        /// This method is required to search and find the history record
        /// of a given document
        /// </summary>
        /// <param name="a_tDoc"></param>
        /// <returns></returns>
        private static Dictionary<int, DocChangeType> FindHistoryDict(Document a_tDoc, bool bCreate = false)
        {
            Dictionary<int, DocChangeType> tDocChangeMap;

            g_tDocHistDict.TryGetValue(a_tDoc.PathName, out tDocChangeMap);

            // We didn't get a doc, create one and add it to the mapping
            if (tDocChangeMap == null && bCreate)
            {
                tDocChangeMap = new Dictionary<int, DocChangeType>();
                g_tDocHistDict.Add(a_tDoc.PathName, tDocChangeMap);
            }

            return tDocChangeMap;
        }

        /// <summary>
        /// Gets the history count of an element
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static int GetDocumentHistoryCount(Document doc)
        {
            // Counts every entry, deleted ones included.
            Dictionary<int, DocChangeType> tDocChangeMap = FindHistoryDict(doc);

            if (tDocChangeMap != null)
            {
                return tDocChangeMap.Count();
            }

            return 0;
        }

        /// <summary>
        /// One set for all documents: the one built by the last LoadTrackedElements call. It is
        /// null until that call, so AddTrackedElement, RemoveTrackedElement and IsTrackedElement
        /// throw NullReferenceException if called first. Their doc argument does not select a set.
        /// </summary>
        private static HashSet<int> g_tHashHist = null;

        /// <summary>
        /// Registers our events handler locally
        /// </summary>
        /// <param name="app"></param>
        public void Execute(UIApplication app)
        {
            // Subscribing twice would run each handler twice per event, hence the flag.
            if (EventRegistered == false)
            {
                app.Application.DocumentChanged += this.OnEventDocumentChanged;
                app.Application.DocumentOpened += this.OpenDocSlot;
                app.Application.DocumentClosing += this.CloseDocSlot;
            }

            EventRegistered = true;
        }

        private void OpenDocSlot(object sender, DocumentOpenedEventArgs args)
        {
            // Opening a document erases any history and read-on-save value left under the same
            // path.
            FlushDocumentHistory(args.Document, true);
        }

        private void CloseDocSlot(object sender, DocumentClosingEventArgs args)
        {
            Document doc = (Document)args.Document;

            // Cache entries are dropped together with the history, so neither outlives the closed
            // document.
            Application.DocumentCache.GetInstance().RemoveDocument(doc);
            FlushDocumentHistory(doc, true);
        }

        /// <summary>
        /// Mark an element as deleted in the history
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="id"></param>
        public static void MarkElementAsDeleted(Document doc, int id)
        {
            // Creates the history if the document has none, so this works before any change event
            // has arrived.
            Dictionary<int, DocChangeType> tDocChangeMap = FindHistoryDict(doc, true);

            // Mark the element as deleted
            if (tDocChangeMap.ContainsKey(id))
            {
                tDocChangeMap[id] = DocChangeType.eDeleted;
            }
            else
            {
                tDocChangeMap.Add(id, DocChangeType.eDeleted);
            }
        }

        /// <summary>
        /// Gets the history of deleted elements (deleted since last sync)
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static List<int> GetDeletedElements(Document doc)
        {
            // Only entries whose latest state is deleted appear here. An element added and then
            // deleted is listed here, not under added.
            List<int> pDeletedElements = new List<int>();
            Dictionary<int, DocChangeType> tDocChangeMap = FindHistoryDict(doc);

            if (tDocChangeMap != null)
            {
                foreach (var kvp in tDocChangeMap)
                {
                    if (kvp.Value == DocChangeType.eDeleted)
                    {
                        pDeletedElements.Add(kvp.Key);
                    }
                }
            }

            return pDeletedElements;
        }
        
        /// <summary>
        /// Gets the list of elements that where added since last sync
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static List<int> GetAddedElements(Document doc)
        {
            // An element added and then modified is listed only under modified, because its entry
            // was overwritten.
            List<int> tAddedElements = new List<int>();
            Dictionary<int, DocChangeType> tDocChangeMap = FindHistoryDict(doc);

            if (tDocChangeMap != null)
            {
                foreach (var kvp in tDocChangeMap)
                {
                    if (kvp.Value == DocChangeType.eAdded)
                    {
                        tAddedElements.Add(kvp.Key);
                    }
                }
            }

            return tAddedElements;
        }

        /// <summary>
        /// Adds an element to our exported elements list.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="id"></param>
        internal static void AddTrackedElement(Document doc, int id)
        {
            g_tHashHist.Add(id);
        }

        /// <summary>
        /// Gets the list of modified elements since last sync
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static List<int> GetModifiedElements(Document doc)
        {
            List<int> tModifiedElements = new List<int>();
            Dictionary<int, DocChangeType> tDocChangeMap = FindHistoryDict(doc);

            if (tDocChangeMap != null)
            {
                foreach (var kvp in tDocChangeMap)
                {
                    if (kvp.Value == DocChangeType.eModified)
                    {
                        tModifiedElements.Add(kvp.Key);
                    }
                }
            }

            return tModifiedElements;
        }

        /// <summary>
        /// Removes an element from the exported list, this is useful when an 
        /// element is getting deleted and we don't need the address anymore.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="id"></param>
        internal static bool RemoveTrackedElement(Document doc, int id)
        {
            return g_tHashHist.Remove(id);
        }

        /// <summary>
        /// Checks if an element is in the exported list. It might indicate that
        /// it was already exported once.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="id"></param>
        internal static bool IsTrackedElement(Document doc, int id)
        {
            return g_tHashHist.Contains(id);
        }

        /// <summary>
        /// Returns modified and add element ids as a static hashset.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        internal static HashSet<int> LoadTrackedElements(Document doc)
        {
            g_tHashHist = ConvertDictToHashSet(doc);
            return g_tHashHist;
        }

        /// <summary>
        /// Callback for doc event changed : handles the history.
        /// Currently handles added, modified, and deleted elements.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnEventDocumentChanged(object sender, DocumentChangedEventArgs args)
        {
            // Only the document held by SynchSettingsForm is tracked; changes to any other open
            // document are never recorded. IsValidObject is checked before its PathName is read.
            Document doc = args.GetDocument();

            // If this document is not valid, or we don't have a valid doc set up
            // return now
            if (doc == null || SynchSettingsForm.Document == null || !SynchSettingsForm.Document.IsValidObject || doc.PathName != SynchSettingsForm.Document.PathName)
                return;

            // Find the changes dictionnary
            Dictionary<int, DocChangeType> tDocChangeMap = FindHistoryDict(doc, true);

            // Handle added elements
            foreach (ElementId id in args.GetAddedElementIds())
            {
                // Added, modified and deleted ids are applied in that order. An id that appears in
                // several lists of one event keeps the last one, e.g. deleted over added. Ids are
                // stored by their IntegerValue.
                if (tDocChangeMap.ContainsKey(id.IntegerValue))
                {
                    tDocChangeMap[id.IntegerValue] = DocChangeType.eAdded;
                }
                else
                {
                    tDocChangeMap.Add(id.IntegerValue, DocChangeType.eAdded);
                }
            }

            // Handle modified
            foreach (ElementId id in args.GetModifiedElementIds())
            {
                // The element is marked as modified
                if (tDocChangeMap.ContainsKey(id.IntegerValue))
                {
                    tDocChangeMap[id.IntegerValue] = DocChangeType.eModified;
                }
                else
                {
                    tDocChangeMap.Add(id.IntegerValue, DocChangeType.eModified);
                }
            }


            // Handle deleted elements
            foreach (ElementId id in args.GetDeletedElementIds())
            {
                if (tDocChangeMap.ContainsKey(id.IntegerValue))
                {
                    tDocChangeMap[id.IntegerValue] = DocChangeType.eDeleted;
                }
                else
                {
                    tDocChangeMap.Add(id.IntegerValue, DocChangeType.eDeleted);
                }
            }
        }

        public string GetName()
        {
            return "Melravan_EventManager";
        }
    }
}
