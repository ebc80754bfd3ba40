using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security;
using System.Text;

namespace Cal.CalIO
{
    /// <summary>
    /// The Draper screen report as an Excel workbook (.xlsx) of one sheet: the workflow's fields,
    /// then one row for each block of measurements, in the order they are passed.
    /// </summary>
    public class Draper_Export
    {
        public byte[] GetDraperFile(Dictionary<string, string> workflowFields, double[] bsSOmeasures, double[] rawMeasures,
            double[] white0, double[] white90, double[] white180, double[] white270, double[] whiteTop, double[] whiteBottom,
            double y1, double y2, double y3, double y4, double y5, double y6)
        {
            var rows = new List<List<object>>();
            foreach (KeyValuePair<string, string> field in workflowFields)
            {
                rows.Add(new List<object> { field.Key, field.Value });
            }
            AddRow(rows, "BsSO", bsSOmeasures);
            AddRow(rows, "Raw", rawMeasures);
            AddRow(rows, "White 0", white0);
            AddRow(rows, "White 90", white90);
            AddRow(rows, "White 180", white180);
            AddRow(rows, "White 270", white270);
            AddRow(rows, "White Top", whiteTop);
            AddRow(rows, "White Bottom", whiteBottom);
            AddRow(rows, "Y", new double[] { y1, y2, y3, y4, y5, y6 });
            return WriteWorkbook(rows);
        }

        private static void AddRow(List<List<object>> rows, string label, double[] values)
        {
            var row = new List<object> { label };
            foreach (double value in values)
            {
                row.Add(value);
            }
            rows.Add(row);
        }

        private static byte[] WriteWorkbook(List<List<object>> rows)
        {
            var sheet = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>"
                + "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>");
            for (int r = 0; r < rows.Count; r++)
            {
                sheet.Append("<row r=\"").Append(r + 1).Append("\">");
                for (int c = 0; c < rows[r].Count; c++)
                {
                    string reference = ColumnName(c) + (r + 1);
                    object value = rows[r][c];
                    if (value is double)
                        sheet.Append("<c r=\"").Append(reference).Append("\"><v>").Append(((double)value).ToString("R", CultureInfo.InvariantCulture)).Append("</v></c>");
                    else
                        sheet.Append("<c r=\"").Append(reference).Append("\" t=\"inlineStr\"><is><t>").Append(SecurityElement.Escape((string)value ?? "")).Append("</t></is></c>");
                }
                sheet.Append("</row>");
            }
            sheet.Append("</sheetData></worksheet>");

            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    AddEntry(zip, "[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>"
                        + "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
                        + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
                        + "<Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                        + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>"
                        + "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>");
                    AddEntry(zip, "_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>"
                        + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                        + "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                    AddEntry(zip, "xl/workbook.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>"
                        + "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">"
                        + "<sheets><sheet name=\"Draper\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                    AddEntry(zip, "xl/_rels/workbook.xml.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>"
                        + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                        + "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
                    AddEntry(zip, "xl/worksheets/sheet1.xml", sheet.ToString());
                }
                return stream.ToArray();
            }
        }

        private static void AddEntry(ZipArchive zip, string name, string content)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                writer.Write(content);
            }
        }

        /// <summary>
        /// A, B, ..., Z, AA, AB, ... for column 0, 1, ...
        /// </summary>
        private static string ColumnName(int column)
        {
            string name = "";
            for (column++; column > 0; column = (column - 1) / 26)
            {
                name = (char)('A' + (column - 1) % 26) + name;
            }
            return name;
        }
    }
}
