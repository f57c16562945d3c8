/*
 * Parses separator-delimited text one physical line at a time and turns the parsed rows into a
 * DataTable. Each constructor copies its source into a new StreamReader. ReadRow loads one line
 * into the shared currentLine field and calls ReadNextObject until that field is empty, each call
 * cutting one field and its separator off the front. CreateDataTable drains rows through ReadRow,
 * optionally treats the first as column names, skips or limits rows by position, settles one type
 * per column index and copies the cells in. Reading only moves forward, so a second Table or
 * CreateDataTable call on the same instance sees only what is left.
 */
using log4net;
using Prompt;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace LorbeRo
{
    /// <summary>
    /// Owns the reader its constructor builds, so instances should be disposed, as ReadCSVFile does
    /// with a using block.
    /// </summary>
    public class CSVReader : IDisposable
    {
        private const string CRLF = "\r\n";
        private const string CR = "\r";
        private const string LF = "\n";

        /// <summary>
        /// Always a StreamReader created by a constructor here, never the caller's object; ReadRow,
        /// the row skip in CreateDataTable and Dispose all work on it.
        /// </summary>
        private TextReader reader;
        public int ScanRows;

        public CSVReader(FileInfo csvFileInfo) : this(csvFileInfo, ',')
        {
        }

        readonly ILog log = LogManager.GetLogger(typeof(CommonUtils));
        /// <summary>
        /// Comma unless a two-argument constructor overwrites it; ReadNextObject compares single
        /// characters against it.
        /// </summary>
        private char fieldSeprator = ',';

        public CSVReader(FileInfo csvFileInfo, char fieldSeprator)
        {
            if (csvFileInfo == null)
                throw new ArgumentNullException("Null FileInfo passed to CSVReader");
            // The file is opened at construction, so a missing or locked file throws here rather
            // than on the first read.
            reader = new StreamReader(File.OpenRead(csvFileInfo.FullName));
            this.fieldSeprator = fieldSeprator;
        }
        public CSVReader(string csvData) : this(csvData, ',')
        {
        }
        public CSVReader(string csvData, char fieldSeprator)
        {
            if (csvData == null)
                throw new ArgumentNullException("Null string passed to CSVReader");

            // The text is encoded to UTF-8 bytes and decoded again by the StreamReader, so the
            // characters come back unchanged.
            reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(csvData)));
            this.fieldSeprator = fieldSeprator;
        }
        public CSVReader(TextReader reader) : this(reader, ',')
        {
        }
        public CSVReader(TextReader reader, char fieldSeprator)
        {
            if (reader == null)
                throw new ArgumentNullException("Null TextReader passed to CSVReader");
            // The whole source is read at construction and copied into memory; the caller's reader
            // is left at its end and is neither closed nor used again.
            this.reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(reader.ReadToEnd())));
            this.fieldSeprator = fieldSeprator;
        }
        /// <summary>
        /// Remainder of the line being parsed: ReadRow fills it, each ReadNextObject call shortens
        /// it, and the row skip in CreateDataTable overwrites it.
        /// </summary>
        string currentLine = "";
        public DataTable Table
        {
            // Builds a table with no header row from all remaining rows, consuming them, so a
            // second read of the property gets only what the first left.
            get { return CreateDataTable(false); }
        }
        /// <summary>
        /// Returns null at the end of input, an empty list for a blank line, and an empty list
        /// after logging when a line fails to parse; a row never spans more than one physical line.
        /// A trailing separator yields no extra field: a,b, gives a and b, while a,,b gives a, an
        /// empty string and b.
        /// </summary>
        public List<object> ReadRow()
        {
            //End of reader
            if (reader.Peek() == '\0')
                return null;
            if ((currentLine = reader.ReadLine()) == null)
                return null;
            List<object> returnResult = new List<object>();
            try
            {
                while (currentLine != "")
                    returnResult.Add(ReadNextObject());

                return returnResult;
            }
            catch (Exception ex)
            {
                log.Error($"CSVToDataTable Data Line:{currentLine}, Exception:{ex.Message}");
                // CreateDataTable skips this empty list, though it still counts toward its row
                // positions.
                return new List<object>();
            }
        }
        /// <summary>
        /// Reads the next CSV object: either a quoted string, or the chars
        /// up to the next separator.
        /// </summary>
        private object ReadNextObject()
        {
            if (currentLine == null)
                return null;
            bool isQuotedString = false;
            if (currentLine.StartsWith("\""))
                isQuotedString = true;
            string returnString = "";
            int position = 0;
            int currentLineLength = currentLine.Length;
            bool found = false;
            // Scans from the front for the index where the field ends: for an unquoted field the
            // first separator or the line end, for a quoted field its closing quote.
            while (!found && position <= currentLineLength)
            {
                // Conditions are tried left to right; for a quoted field that neither closes
                // before a separator nor ends the line with a quote, the scan reaches the last
                // character, Substring(position, 2) runs past the end and throws, and ReadRow
                // catches it.
                if (((!isQuotedString && position == currentLineLength) ||
                  (!isQuotedString && currentLine.Substring(position, 1) == fieldSeprator.ToString()))
                  || (isQuotedString && position == currentLineLength - 1 && currentLine.EndsWith("\""))
                  // A quote closes the field only when an odd number of quotes follow the opening
                  // one up to it; an escaped "" before the separator is part of the value.
                  || (isQuotedString && currentLine.Substring(position, 2) == ("\"" + fieldSeprator.ToString()) && currentLine.Substring(1, position).Split('"').Length % 2 == 0))
                {
                    found = true;
                }
                else
                {
                    position++;

                }
            }
            if (isQuotedString)
            {
                // Position should now be on the closing quote; it is moved past it so the cut
                // below keeps that quote, and any other character is reported as a
                // FormatException.
                if (position > currentLineLength || !currentLine.Substring(position, 1).StartsWith("\""))
                    throw new FormatException("Invalid CSV format: " + currentLine.Substring(0, position));
                position++;
            }
            // Doubled quotes are collapsed before the outer quotes are stripped. For the line
            // "a""b",c the cut is "a""b", collapsing gives "a"b", the stripping below leaves a"b,
            // and c remains in currentLine.
            returnString = currentLine.Substring(0, position).Replace("\"\"", "\"");
            // Skips the separator at position; at the line end there is none, so the line is
            // emptied and ReadRow's loop stops.
            if (position < currentLineLength)
                currentLine = currentLine.Substring(position + 1);
            else
                currentLine = "";

            if (isQuotedString)
            {
                // Only one quote is removed from each end; an empty quoted field "" collapses
                // above to a single quote, which this check removes, giving an empty string.
                if (returnString.StartsWith("\""))
                    returnString = returnString.Substring(1);
                if (returnString.EndsWith("\""))
                    returnString = returnString.Substring(0, returnString.Length - 1);
                return returnString;
            }
            // Unquoted text goes through Utils.ToString; quoted text is returned as the bare
            // string.
            return Utils.ToString(returnString);
        }

        public DataTable CreateDataTable(bool headerRow)
        {
            return CreateDataTable(headerRow, -1, -1);
        }

        /// <summary>
        /// rowStart -1 means no skipping and no limit; any other value skips that many raw lines
        /// after the optional header, and rowCount then caps the rows read, with -1 for no cap.
        /// Positions count every line read, blank or failed ones included.
        /// </summary>
        public DataTable CreateDataTable(bool headerRow, long rowStart, long rowCount)
        {
            List<List<object>> rows = new List<List<object>>();
            List<object> row = null;

            bool headerRowSent = false;

            long currentRow = 0;

            if (!headerRow)
                headerRowSent = true;

            if (!headerRowSent)
            {
                // The first line becomes the header even when it parses to an empty list.
                if ((row = ReadRow()) != null)
                {
                    rows.Add(row);
                }
                headerRowSent = true;
            }
            if (rowStart > 0)
            {
                // Skipped lines are read with ReadLine directly, so they are not parsed and a
                // malformed one is neither logged nor rejected.
                while (currentRow < rowStart)
                {
                    //End of reader
                    if (reader.Peek() == '\0' || (currentLine = reader.ReadLine()) == null)
                        break;
                    currentRow++;
                }
            }
            while ((row = ReadRow()) != null)
            {
                // headerRowSent is already true here. Traced: rowStart -1, or rowCount -1 once
                // currentRow has reached rowStart, never breaks; otherwise the loop stops when
                // currentRow reaches rowStart + rowCount. With rowStart 2 and rowCount 3, two
                // lines are skipped, positions 2, 3 and 4 are kept, and the next line is read and
                // dropped.
                if (headerRowSent && !((rowStart == -1) ? currentRow >= 0 : ((currentRow >= rowStart && rowCount == -1) ? currentRow >= 0 : currentRow < rowStart + rowCount)))
                    break;
                // Blank or failed lines add nothing but still advance currentRow.
                if (row.Count > 0)
                    rows.Add(row);
                if (headerRowSent)
                    currentRow++;
                else
                    headerRowSent = true;
            }

            List<Type> types = new List<Type>();
            List<string> columns = new List<string>();

            //Read columns
            if (headerRow && rows.Count > 0)
            {
                foreach (object headerCell in rows[0])
                {
                    columns.Add(headerCell.ToString().Trim());
                }
            }

            headerRowSent = false;
            foreach (List<object> currentRows in rows)
            {
                // The header entry is skipped by toggling headerRowSent, the same way the copy
                // loop below does.
                if (headerRowSent || (!headerRow))
                {
                    for (int cellIndex = 0; cellIndex < currentRows.Count; cellIndex++)
                    {
                        // The first value seen at an index starts that column as string, and each
                        // later value is folded in with StringConverter.FindCommonType; the column
                        // count equals the longest data row.
                        if (types.Count < cellIndex + 1)
                            types.Add(typeof(string));
                        else
                            types[cellIndex] = StringConverter.FindCommonType(types[cellIndex], currentRows[cellIndex].GetType());
                    }
                }
                else
                {
                    headerRowSent = true;
                    continue;
                }
            }

            // Header names beyond the longest data row still get columns, typed string because the
            // names are strings.
            for (int cellIndex = types.Count; cellIndex < columns.Count; cellIndex++)
            {
                types.Add(columns[cellIndex].GetType());
            }

            DataTable table = new DataTable();

            for (int columnIndex = 0; columnIndex < types.Count; columnIndex++)
            {
                table.Columns.Add();
                table.Columns[columnIndex].DataType = types[columnIndex];
                // Columns past the header keep the default names DataTable assigns; two equal
                // header names make this assignment throw DuplicateNameException.
                if (columnIndex < columns.Count)
                    table.Columns[columnIndex].ColumnName = columns[columnIndex];
            }

            headerRowSent = false;
            foreach (List<object> currentRows in rows)
            {
                if (headerRowSent || (!headerRow))
                {
                    DataRow tableRow = table.NewRow();
                    // Cells are placed by index, so a short row leaves its later columns null, and
                    // a value the column type cannot hold throws here.
                    for (int cellIndex = 0; cellIndex < currentRows.Count; cellIndex++)
                    {
                        tableRow[cellIndex] = currentRows[cellIndex];
                    }
                    table.Rows.Add(tableRow);
                }
                else
                    headerRowSent = true;
            }
            return table;
        }

        public static DataTable ReadCSVFile(string filename, bool headerRow, int scanRows)
        {
            // The using block disposes the reader whether building succeeds or throws.
            using (var csv = new CSVReader(new FileInfo(filename)))
            {
                csv.ScanRows = scanRows;
                return csv.CreateDataTable(headerRow);
            }
        }

        public static DataTable ReadCSVFile(string filename, bool headerRow)
        {
            using (var csv = new CSVReader(new FileInfo(filename)))
            {
                return csv.CreateDataTable(headerRow);
            }
        }
        #region IDisposable Members

        public void Dispose()
        {
            // Close errors are swallowed so disposal does not throw; closing the StreamReader also
            // closes the stream beneath it, releasing the file.
            if (reader != null)
            {
                try
                {
                    reader.Close();
                }
                catch
                {
                }
            }
        }

        #endregion
    }
}
