/*
 * Fills a Word template page by page. Open snapshots the body as deep clones, records the Text
 * nodes that hold known «…» placeholders inside those clones, empties the live body and stamps
 * today's date into footer fields. The setters and AddFields then edit the snapshot, and each
 * AddNewPage appends a page-break paragraph followed by fresh clones of the snapshot's tables and
 * paragraphs, so a page shows the values set before that call. Save restores the template's
 * section properties, saves and closes the package. The expected order is Open, then rounds of
 * setters, AddFields, AddNewPage and EmptyFieldsTable, then Save once.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Drawing = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using System.Linq;
using ExcelOpenXML;

namespace ExcelOpenXML
{
    /// <summary>
    /// One instance serves one Open-to-Save cycle: Save closes the package, and the snapshot and
    /// placeholder bindings are built only in Open.
    /// </summary>
    [Guid("96301B64-FA31-40B6-9585-4D9CD882020F")]
    [ComVisible(true)]
    public class OpenXmlWordDoc : IOpenXMLWordDocument
    {
        /// <summary>
        /// Package opened read-write by Open and closed by Save; the footer edits and the rebuilt
        /// body are written back to the same file.
        /// </summary>
        public WordprocessingDocument Document { get; set; }
        /// <summary>
        /// Deep clones of the template body's direct children, in document order, taken in Open.
        /// Placeholders are found and edited here, not in the live body, and AddNewPage and
        /// AddSectionProperties copy from this list. _panSpacesNo is an index into it.
        /// </summary>
        private ArrayList _bodyElements;
        /// <summary>
        /// Each Text field points at one placeholder node inside _bodyElements, bound by
        /// SetBodyFields. It stays null when the template lacks that placeholder, which turns the
        /// matching setter into a no-op. Writing to it changes every page cloned afterwards, but
        /// not pages already appended.
        /// </summary>
        private Text _nameText;
        private Text _titleText;
        private Text _employeerID;
        private Text _actionText;
        private Text _reasonText;
        private Text _panSpaces;
        private Text _fieldsText;
        private Text _commentText;
        private Text _supervisorNameOld;
        private Text _supervisorTitleOld;
        private Text _supervisorIDOld;
        private Text _supervisorName;
        private Text _supervisorTitle;
        private Text _supervisorID;
        /// <summary>
        /// Template table in _bodyElements whose cell paragraph holds the "_T_Fields" marker as a
        /// plain run. AddFields appends rows to it and EmptyFieldsTable trims it back to its first
        /// row; because it lives in the snapshot, each page clones its current rows.
        /// </summary>
        private Table _fieldsTable;
        /// <summary>
        /// Rows added by AddFields since the last EmptyFieldsTable; AddNewPage subtracts it from 17
        /// to size the padding in place of the «PAN_Spaces» paragraph.
        /// </summary>
        private int _fieldsCount;
        /// <summary>
        /// Index in _bodyElements of the top-level paragraph whose simple field shows «PAN_Spaces».
        /// The value -1 means none was found, so no index matches in AddNewPage and every paragraph
        /// is copied as-is.
        /// </summary>
        private int _panSpacesNo = -1;
        /// <summary>
        /// Returns true on success. On any exception, error gets the exception message and the
        /// result is false. The body is changed only in memory here; nothing reaches the file until
        /// Save.
        /// </summary>
        public bool Open(string filePath, out string error)
        {
            error = "";
            try
            {
                Document = WordprocessingDocument.Open(filePath, true);
                var mainDocumentPart = Document.MainDocumentPart;
                // The snapshot is built before the body is cleared so the template survives; from
                // here on the live body is rebuilt only from these clones.
                _bodyElements = new ArrayList();
                foreach (var e in Document.MainDocumentPart.Document.Body)
                {
                    _bodyElements.Add(e.Clone());
                }

                // Must run after the snapshot exists and before any setter, AddFields or
                // AddNewPage, since it binds the Text fields and _fieldsTable to nodes in the
                // clones.
                SetBodyFields();

                // Leaves the body empty, so the output contains only what AddNewPage, AddBreak and
                // AddSectionProperties append later. The template's section properties come back
                // only at Save.
                Document.MainDocumentPart.Document.Body.RemoveAllChildren();

                // Footers are edited in place, not snapshotted. Every footer SimpleField whose run
                // text is exactly «Generate_Date» is replaced once, and the result is saved with
                // the file.
                foreach (var pH in mainDocumentPart.FooterParts)
                {
                    var h = pH.Footer;

                    foreach (var fi in h.Descendants<SimpleField>())
                    {
                        foreach (var r in fi.Elements<Run>())
                        {
                            // A run with no Text, such as one that only holds formatting, is skipped.
                            var t = r.Elements<Text>().FirstOrDefault();
                            if (t != null && t.Text == "«Generate_Date»")
                            {
                                // Local time at Open; ToShortDateString formats it in the current
                                // culture, so the text differs between machines with different
                                // regional settings.
                                var generateTime = DateTime.Now;
                                var shortDate = generateTime.ToShortDateString();
                                t.Text = shortDate;
                                // Stops at the first matching run of this field; the remaining
                                // fields in the footer are still checked by the outer loop.
                                break;
                            }
                        }
                    }

                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes into the «TC_Name» node bound in the template snapshot, or does nothing if the
        /// template has none. As with every setter here, the value appears only on pages added by
        /// later AddNewPage calls.
        /// </summary>
        public void SetName(string fieldValue)
        {
            if (_nameText != null)
            {
                _nameText.Text = fieldValue;
            }
        }

        /// <summary>
        /// Targets the «TC_Title» placeholder; silently ignored when the template has none.
        /// </summary>
        public void SetTitle(string fieldValue)
        {
            if (_titleText != null)
            {
                _titleText.Text = fieldValue;
            }
        }

        /// <summary>
        /// Targets the «Action» placeholder; silently ignored when absent.
        /// </summary>
        public void SetAction(string fieldValue)
        {
            if (_actionText != null)
            {
                _actionText.Text = fieldValue;
            }
        }

        /// <summary>
        /// Targets the «Reason» placeholder; silently ignored when absent.
        /// </summary>
        public void SetReason(string fieldValue)
        {
            if (_reasonText != null)
            {
                _reasonText.Text = fieldValue;
            }
        }

        /// <summary>
        /// Targets the «TC_Employee_ID» placeholder; silently ignored when absent.
        /// </summary>
        public void SetEmpoyeerID(string fieldValue)
        {
            if (_employeerID != null)
            {
                _employeerID.Text = fieldValue;
            }
        }

        /// <summary>
        /// Targets the Text node holding the "_T_Fields" marker, which sits in the same template
        /// table that AddFields extends. The marker may also sit inside a simple field, where it is
        /// bound without the table.
        /// </summary>
        public void SetFieldText(string fieldValue)
        {
            if (_fieldsText != null)
            {
                _fieldsText.Text = fieldValue;
            }
        }

        /// <summary>
        /// Targets either a «Comment» node or a plain "Comment" node whose separate guillemet runs
        /// SetBodyFields emptied; if both occur, the one matched last in the scan wins.
        /// </summary>
        public void SetCommentText(string fieldValue)
        {
            if (_commentText != null)
            {
                _commentText.Text = fieldValue;
            }
        }

        /// <summary>
        /// Targets the «SupervisorName» placeholder; silently ignored when absent.
        /// </summary>
        public void SetSupervisorName(string fieldValue)
        {
            if (_supervisorName != null)
            {
                _supervisorName.Text = fieldValue;
            }
        }

        /// <summary>
        /// Targets the «SupervisorName_Old» placeholder; silently ignored when absent.
        /// </summary>
        public void SetSupervisorOldName(string fieldValue)
        {
            if (_supervisorNameOld != null)
            {
                _supervisorNameOld.Text = fieldValue;
            }
        }

        /// <summary>
        /// Targets the «SupervisorTitle» placeholder; silently ignored when absent.
        /// </summary>
        public void SetSupervisorTitle(string fieldValue)
        {
            if (_supervisorTitle != null)
            {
                _supervisorTitle.Text = fieldValue;
            }
        }

        /// <summary>
        /// Targets the «SupervisorTitle_Old» placeholder; silently ignored when absent.
        /// </summary>
        public void SetSupervisorOldTitle(string fieldValue)
        {
            if (_supervisorTitleOld != null)
            {
                _supervisorTitleOld.Text = fieldValue;
            }
        }

        /// <summary>
        /// Targets the «SupervisorID» placeholder; silently ignored when absent.
        /// </summary>
        public void SetSupervisorID(string fieldValue)
        {
            if (_supervisorID != null)
            {
                _supervisorID.Text = fieldValue;
            }
        }

        /// <summary>
        /// Targets the «SupervisorID_Old» placeholder; silently ignored when absent.
        /// </summary>
        public void SetSupervisorOldID(string fieldValue)
        {
            if (_supervisorIDOld != null)
            {
                _supervisorIDOld.Text = fieldValue;
            }
        }

        public bool SetField(string fieldName, string fieldValue)
        {
            if (_nameText != null)
            {
                _nameText.Text = fieldValue;
            }

            return true;
        }

        public bool Create(string filePath)
        {
            return true;
        }

        /// <summary>
        /// Returns false if any step throws, without reporting the exception. Because Close ends
        /// the package, call it once per Open and only after the last AddNewPage.
        /// </summary>
        public bool Save()
        {
            try
            {
                // The body-level section properties belong as the last child of the body in
                // WordprocessingML, so they are appended now, after all pages. AddNewPage copies
                // only tables and paragraphs, so this is the one place they are restored.
                AddSectionProperties();
                Document.MainDocumentPart.Document.Save();
                Document.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Appends one paragraph to the live body holding a single run of iCount Break elements.
        /// With no break type set, these are text-wrapping line breaks. An iCount of 0 or less
        /// still appends a paragraph with an empty run. Failures, such as a call before Open leaves
        /// Document null, are swallowed.
        /// </summary>
        public void AddBreak(int iCount = 1)
        {
            try
            {
                var run = new Run();
                for (int i = 0; i < iCount; i++)
                {
                    run.AppendChild(new Break());
                }

                var para = new Paragraph(run);
                Document.MainDocumentPart.Document.Body.AppendChild(para);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Appends a three-cell row of name, old value and new value to the template table, not to
        /// the live body. The row shows on the next AddNewPage and is repeated on every page after
        /// that until EmptyFieldsTable. When no table carried the "_T_Fields" marker, nothing
        /// changes, including _fieldsCount.
        /// </summary>
        public void AddFields(string fieldName, string oldValue, string newValue)
        {
            try
            {
                if (_fieldsTable != null)
                {
                    var row = new TableRow();

                    var cell1 = new TableCell();
                    row.Append(cell1);
                    cell1.Append(new Paragraph(new Run(new Text(fieldName))));

                    var cell2 = new TableCell();
                    row.Append(cell2);
                    cell2.Append(new Paragraph(new Run(new Text(oldValue))));

                    var cell3 = new TableCell();
                    row.Append(cell3);
                    cell3.Append(new Paragraph(new Run(new Text(newValue))));

                    _fieldsTable.Append(row);
                    // The count is raised only for appended rows. For example, three calls give 3,
                    // so the next AddNewPage pads with 17 - 3 = 14 breaks.
                    _fieldsCount++;
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Resets the count even when no fields table exists, then removes every row after the
        /// first. Rows already copied onto earlier pages are separate clones and stay as they are.
        /// A table with zero or one row is left unchanged.
        /// </summary>
        public void EmptyFieldsTable()
        {
            try
            {
                _fieldsCount = 0;
                if (_fieldsTable != null)
                {
                    var keepFirst = true;
                    // Rows are collected first and removed in a second pass, because removing
                    // children while enumerating Elements<TableRow>() would alter the sequence
                    // being iterated.
                    var removeArr = new ArrayList();
                    foreach (var r in _fieldsTable.Elements<TableRow>())
                    {
                        if (keepFirst)
                        {
                            keepFirst = false;
                        }
                        else
                        {
                            removeArr.Add(r);
                        }
                    }
                    {
                        for (var i = 0; i < removeArr.Count; i++)
                        {
                            var r = removeArr[i] as TableRow;
                            _fieldsTable.RemoveChild(r);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

        }


        /// <summary>
        /// Appends one page's content to the live body: an empty paragraph marked PageBreakBefore,
        /// then a fresh clone of each template table and paragraph in template order. Clones are
        /// taken now, so later setter calls don't alter this page. Other element kinds among the
        /// top-level children, including section properties, are not copied here. Failures, such as
        /// calling before Open, are swallowed.
        /// </summary>
        public void AddNewPage()
        {
            try
            {
                var run = new Run();

                var para = new Paragraph(run);
                // A newly built paragraph has no properties yet, so they are created before
                // PageBreakBefore is set.
                if (para.ParagraphProperties == null)
                {
                    para.ParagraphProperties = new ParagraphProperties();
                }

                // This empty paragraph starts each page, the first included, and carries no
                // template content itself.
                para.ParagraphProperties.PageBreakBefore = new PageBreakBefore();
                Document.MainDocumentPart.Document.Body.AppendChild(para);
                for (int i = 0; i < _bodyElements.Count; i++)
                {
                    var el = _bodyElements[i] as Table;
                    if (el != null)
                    {
                        var newTable = el.Clone() as Table;
                        Document.MainDocumentPart.Document.Body.Append(newTable);
                    }

                    var paragraph = _bodyElements[i] as Paragraph;
                    if (paragraph != null)
                    {
                        // The «PAN_Spaces» paragraph is not copied; it is replaced by padding
                        // breaks, or dropped when no padding is needed.
                        if (i != _panSpacesNo)
                        {
                            var newPara = paragraph.Clone() as Paragraph;
                            Document.MainDocumentPart.Document.Body.Append(newPara);
                        }
                        else
                        {
                            // The fields table rows and the padding breaks add up to 17. With 5
                            // rows, AddBreak(12) appends one paragraph of 12 breaks; with 17 or
                            // more rows nothing is added.
                            if (_fieldsCount < 17)
                            {
                                // AddBreak appends straight to the live body, so the padding lands
                                // at the position of the skipped paragraph within the page.
                                AddBreak(17 - _fieldsCount);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Appends a clone of every SectionProperties element among the template's top-level
        /// children to the end of the body. Errors are swallowed so Save still goes on to save and
        /// close.
        /// </summary>
        private void AddSectionProperties()
        {
            try
            {


                for (int i = 0; i < _bodyElements.Count; i++)
                {
                    var el = _bodyElements[i] as SectionProperties;
                    if (el != null)
                    {
                        var newSectionProperties = el.Clone() as SectionProperties;
                        Document.MainDocumentPart.Document.Body.Append(newSectionProperties);
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Binds the Text fields to placeholder nodes inside _bodyElements; only exact whole-string
        /// matches count, so a placeholder split across runs or Text nodes is missed. Table cells
        /// are searched in two passes, first plain runs in cell paragraphs and then runs inside
        /// SimpleField children of those paragraphs. Top-level paragraphs are searched only for
        /// «PAN_Spaces» in simple fields. A placeholder found more than once binds to the last node
        /// found. An exception stops the scan and keeps the bindings made so far.
        /// </summary>
        private void SetBodyFields()
        {
            try
            {
                for (int i = 0; i < _bodyElements.Count; i++)
                {
                    var table = _bodyElements[i] as Table;
                    if (table != null)
                    {
                        // Only direct rows, cells and paragraphs are visited, so a table nested
                        // inside a cell is not searched.
                        foreach (var r in table.Elements<TableRow>())
                        {
                            foreach (var c in r.Elements<TableCell>())
                            {
                                var paraCount = c.Elements<Paragraph>().Count();
                                var fieldCount = c.Elements<SimpleField>().Count();
                                foreach (var p in c.Elements<Paragraph>())
                                {
                                    foreach (var run in p.Elements<Run>())
                                    {
                                        foreach (var t in run.Elements<Text>())
                                        {
                                            // Plain-run pass; the branches form one chain, so each
                                            // Text node matches at most one placeholder.
                                            if (t.Text == "«TC_Name»")
                                            {
                                                _nameText = t;
                                            }
                                            else
                                            {
                                                if (t.Text == "_T_Fields")
                                                {
                                                    _fieldsText = t;
                                                    // Only this plain-run branch records the table. The
                                                    // same marker inside a simple field further down
                                                    // sets _fieldsText but leaves _fieldsTable as it
                                                    // was.
                                                    _fieldsTable = table;
                                                }
                                                else
                                                {
                                                    if (t.Text == "«TC_Title»")
                                                    {
                                                        _titleText = t;
                                                    }
                                                    else
                                                    {
                                                        if (t.Text == "«TC_Employee_ID»")
                                                        {
                                                            _employeerID = t;
                                                        }
                                                        else
                                                        {
                                                            if (t.Text == "«Action»")
                                                            {
                                                                _actionText = t;
                                                            }
                                                            else
                                                            {
                                                                if (t.Text == "«Reason»")
                                                                {
                                                                    _reasonText = t;
                                                                }
                                                                else
                                                                {
                                                                    // Inside a table this binds the node but does not
                                                                    // set _panSpacesNo, so it causes no padding in
                                                                    // AddNewPage.
                                                                    if (t.Text == "«PAN_Spaces»")
                                                                    {
                                                                        _panSpaces = t;
                                                                    }
                                                                    else
                                                                    {
                                                                        if (t.Text == "_T_Fields")
                                                                        {
                                                                            _fieldsText = t;
                                                                        }
                                                                        else
                                                                        {
                                                                            if (t.Text == "«Comment»")
                                                                            {
                                                                                _commentText = t;
                                                                            }
                                                                            else
                                                                            {
                                                                                // A bare "Comment" text whose guillemets sit in
                                                                                // separate Text nodes of the same paragraph. Those
                                                                                // guillemet nodes are emptied in the snapshot, so a
                                                                                // value later written through SetCommentText appears
                                                                                // without them on every page.
                                                                                if (t.Text == "Comment")
                                                                                {
                                                                                    _commentText = t;
                                                                                    foreach (var rq in p.Elements<Run>())
                                                                                    {
                                                                                        foreach (var tq in rq.Elements<Text>())
                                                                                        {
                                                                                            // Only Text nodes that are exactly one guillemet are
                                                                                            // cleared; a guillemet joined to other characters
                                                                                            // stays.
                                                                                            if (tq.Text == "«" || tq.Text == "»")
                                                                                            {
                                                                                                tq.Text = "";
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (t.Text == "«SupervisorName_Old»")
                                                                                    {
                                                                                        _supervisorNameOld = t;
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        if (t.Text == "«SupervisorTitle_Old»")
                                                                                        {
                                                                                            _supervisorTitleOld = t;
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            if (t.Text == "«SupervisorID_Old»")
                                                                                            {
                                                                                                _supervisorIDOld = t;
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                if (t.Text == "«SupervisorName»")
                                                                                                {
                                                                                                    _supervisorName = t;
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    if (t.Text == "«SupervisorTitle»")
                                                                                                    {
                                                                                                        _supervisorTitle = t;
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        if (t.Text == "«SupervisorID»")
                                                                                                        {
                                                                                                            _supervisorID = t;
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Simple-field pass over the same paragraph: runs wrapped in
                                    // SimpleField children are matched against the same
                                    // placeholder list.
                                    foreach (var f in p.Elements<SimpleField>())
                                    {
                                        foreach (var run in f.Elements<Run>())
                                        {
                                            foreach (var t in run.Elements<Text>())
                                            {
                                                if (t.Text == "«TC_Name»")
                                                {
                                                    _nameText = t;
                                                }
                                                else
                                                {
                                                    if (t.Text == "«TC_Title»")
                                                    {
                                                        _titleText = t;
                                                    }
                                                    else
                                                    {
                                                        if (t.Text == "«TC_Employee_ID»")
                                                        {
                                                            _employeerID = t;
                                                        }
                                                        else
                                                        {
                                                            if (t.Text == "«Action»")
                                                            {
                                                                _actionText = t;
                                                            }
                                                            else
                                                            {
                                                                if (t.Text == "«Reason»")
                                                                {
                                                                    _reasonText = t;
                                                                }
                                                                else
                                                                {
                                                                    if (t.Text == "«PAN_Spaces»")
                                                                    {
                                                                        _panSpaces = t;
                                                                    }
                                                                    else
                                                                    {
                                                                        if (t.Text == "_T_Fields")
                                                                        {
                                                                            _fieldsText = t;
                                                                        }
                                                                        else
                                                                        {
                                                                            if (t.Text == "«Comment»")
                                                                            {
                                                                                _commentText = t;
                                                                            }
                                                                            else
                                                                            {
                                                                                if (t.Text == "Comment")
                                                                                {
                                                                                    _commentText = t;
                                                                                    // Here only the runs of this one field are searched
                                                                                    // for lone guillemets, not the whole paragraph.
                                                                                    foreach (var rq in f.Elements<Run>())
                                                                                    {
                                                                                        foreach (var tq in rq.Elements<Text>())
                                                                                        {
                                                                                            if (tq.Text == "«" || tq.Text == "»")
                                                                                            {
                                                                                                tq.Text = "";
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (t.Text == "«SupervisorName_Old»")
                                                                                    {
                                                                                        _supervisorNameOld = t;
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        if (t.Text == "«SupervisorTitle_Old»")
                                                                                        {
                                                                                            _supervisorTitleOld = t;
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            if (t.Text == "«SupervisorID_Old»")
                                                                                            {
                                                                                                _supervisorIDOld = t;
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                if (t.Text == "«SupervisorName»")
                                                                                                {
                                                                                                    _supervisorName = t;
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    if (t.Text == "«SupervisorTitle»")
                                                                                                    {
                                                                                                        _supervisorTitle = t;
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        if (t.Text == "«SupervisorID»")
                                                                                                        {
                                                                                                            _supervisorID = t;
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Top-level paragraph outside any table; only simple-field runs are checked,
                    // and only for «PAN_Spaces».
                    var para = _bodyElements[i] as Paragraph;
                    if (para != null)
                    {
                        foreach (var f in para.Elements<SimpleField>())
                        {
                            foreach (var run in f.Elements<Run>())
                            {
                                foreach (var t in run.Elements<Text>())
                                {
                                    if (t.Text == "«PAN_Spaces»")
                                    {
                                        _panSpaces = t;
                                        // AddNewPage compares against the index, not the node. If
                                        // several paragraphs carry the marker, only the last one
                                        // found is replaced.
                                        _panSpacesNo = i;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
