/*
 * Exports and imports per-product report settings as CSV. Export loads all products, then the
 * saved summary report config, then the global categories, and writes one row per product. Import
 * parses a user-picked file, shows a measurement-units dialog for it, and only on OK sends the
 * parsed rows as the new config. Failures to load products or config, to parse the file or to save
 * the config show an error popup before rejecting. File-dialog and file-save failures reject
 * without one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.RootInterfaces;
using IxvoNo.UI.Common;

namespace IxvoNo.Common
{
    /// <summary>
    /// writes the products' summary report info (category, name, sizes, price, weight, notes) to a CSV file the user picks,
    /// and reads it back from one into the server's summary report config
    /// </summary>
    public class ProductReportInfoController : IProductReportInfoController
    {
        /// <summary>
        /// Used as the save extension and as the only extension allowed when loading.
        /// </summary>
        private const string FileExtension = "csv";
        private const string DefaultFileName = "products_report_info";

        /// <summary>
        /// Sets the header and the order in which ToCSV writes fields. FromCSV finds each column by
        /// header name, so files with reordered or extra columns still load.
        /// </summary>
        private static readonly string[] Columns =
        {
            "productId", "categoryName", "name", "sizeMetric", "sizeImperial", "showInReport", "price", "weight", "additionalNotes"
        };

        public IPromise SaveAllAvailableProductsToCSV()
        {
            var deferred = new Deferred();
            Root.Root.Data.Products.GetAll()
                .Done(productsList =>
                {
                    var config = new SummaryReportConfig();
                    // Stays empty if the categories fetch fails, because the Always below still
                    // runs; new rows then get blank category names.
                    var categories = new CategoriesList();
                    Root.Root.Data.Products.GetSummaryReportConfig()
                        .Done(c => config = c)
                        .Fail(ex =>
                        {
                            Core_old.GetUIRoot().ShowErrorPopup(ex);
                            deferred.Reject(ex);
                        })
                        .Done(() => Root.Root.Data.Categories.GetGlobal()
                        .Done(c => categories = c)
                        .Always(() =>
                        {
                            // A missing product list exports a header-only file.
                            var products = productsList.products ?? new List<ProductsList.ProductInfo>();
                            var rows = new List<SummaryReportConfig.ProductConfig>();
                            foreach (var product in products)
                            {
                                // A saved row is written as stored, including its category name. A
                                // product without one gets its current category, its name and
                                // showInReport true. Saved rows for products no longer listed are
                                // left out.
                                if (!config.TryGetProductById(product.id, out var row))
                                    row = new SummaryReportConfig.ProductConfig
                                    {
                                        productId = product.id, categoryName = CategoryOf(categories, product.id), name = product.name, showInReport = true
                                    };
                                rows.Add(row);
                            }
                            Root.Root.FileSystemIO.SaveUserFile(ToCSV(rows), DefaultFileName, FileExtension)
                                .Done(() => deferred.Resolve())
                                .Fail(ex => deferred.Reject(ex));
                        }));
                })
                .Fail(ex =>
                {
                    Core_old.GetUIRoot().ShowErrorPopup(ex);
                    deferred.Reject(ex);
                });
            return deferred;
        }

        public IPromise LoadProductsReportInfoFromCSV(DTS.SummaryReportSettings.Coverage settingsCoverage)
        {
            var deferred = new Deferred();
            Root.Root.FileSystemIO.LoadUserFile(new[] { FileExtension })
                .Done(file =>
                {
                    List<SummaryReportConfig.ProductConfig> rows;
                    try
                    {
                        // A null body parses as empty text and fails as an empty file. TrimStart
                        // drops a leading byte order mark, which GetString keeps as a character
                        // and which would stop the first header from matching productId.
                        rows = FromCSV(Encoding.UTF8.GetString(file.Body ?? new byte[0]).TrimStart((char)0xFEFF));
                    }
                    catch (Exception ex)
                    {
                        Core_old.GetUIRoot().ShowErrorPopup(ex);
                        deferred.Reject(ex);
                        return;
                    }

                    Core_old.GetUIRoot().ShowProductsReportInfoMeasurementUnitsEditorDialog(settingsCoverage, file.FileName)
                        .Done(result =>
                        {
                            // Cancel resolves rather than rejects, so callers see success while
                            // nothing is saved.
                            if (result != DialogOKCancelResults.OK)
                            {
                                deferred.Resolve();
                                return;
                            }
                            // The config sent holds only the rows read from the file.
                            Root.Root.Data.Products.SetSummaryReportConfig(new SummaryReportConfig { products = rows })
                                .Done(() => deferred.Resolve())
                                .Fail(ex =>
                                {
                                    Core_old.GetUIRoot().ShowErrorPopup(ex);
                                    deferred.Reject(ex);
                                });
                        })
                        .Fail(ex => deferred.Reject(ex));
                })
                .Fail(ex => deferred.Reject(ex));
            return deferred;
        }

        private static string CategoryOf(CategoriesList categories, Guid productId)
        {
            // Finds the first category whose product list holds the id; a null category list or no
            // match gives an empty name.
            var category = categories.categories?.Find(c => c.products != null && Array.Exists(c.products, p => p == productId));
            return category?.name ?? "";
        }

        private static string ToCSV(List<SummaryReportConfig.ProductConfig> rows)
        {
            var builder = new StringBuilder();
            builder.AppendLine(string.Join(",", Columns));
            foreach (var row in rows)
            {
                // Invariant culture keeps the decimal point a dot, so 12.5 is never written as
                // 12,5. A null price or weight becomes an empty field, which is read back as null.
                var fields = new[]
                {
                    ((Guid)row.productId).ToString(), row.categoryName, row.name, row.sizeMetric, row.sizeImperial,
                    row.showInReport ? "true" : "false",
                    row.price.HasValue ? row.price.Value.ToString(CultureInfo.InvariantCulture) : "",
                    row.weight.HasValue ? row.weight.Value.ToString(CultureInfo.InvariantCulture) : "",
                    row.additionalNotes
                };
                // Lines end with Environment.NewLine, and the parser drops carriage returns, so
                // either line ending reads back.
                builder.AppendLine(string.Join(",", Array.ConvertAll(fields, Quote)));
            }
            return builder.ToString();
        }

        private static string Quote(string field)
        {
            field = field ?? "";
            // Quotes fields that hold a comma, semicolon, quote or line break, and doubles the
            // inner quotes: 5" pipe becomes "5"" pipe". Semicolons count because the reader may
            // pick ';' as the separator.
            return field.IndexOfAny(new[] { ',', ';', '"', '\n', '\r' }) < 0 ? field : "\"" + field.Replace("\"", "\"\"") + "\"";
        }

        private static List<SummaryReportConfig.ProductConfig> FromCSV(string text)
        {
            var records = ParseRecords(text);
            if (records.Count == 0)
                throw new FormatException("the CSV file is empty");

            var header = records[0];
            // index[i] is the file column holding Columns[i], or -1 if absent; headers match after
            // trimming and case-insensitively.
            var index = new int[Columns.Length];
            for (int i = 0; i < Columns.Length; i++)
                index[i] = header.FindIndex(h => string.Equals(h.Trim(), Columns[i], StringComparison.OrdinalIgnoreCase));
            // Only productId is required; every other missing column reads as empty.
            if (index[0] < 0)
                throw new FormatException("the CSV file has no productId column");

            var rows = new List<SummaryReportConfig.ProductConfig>();
            for (int r = 1; r < records.Count; r++)
            {
                var record = records[r];
                // Missing or out-of-range columns give an empty string, so short rows load with
                // blanks.
                string field(int column) => index[column] >= 0 && index[column] < record.Count ? record[index[column]].Trim() : "";
                // A blank line parses as one empty field and is skipped.
                if (record.Count == 1 && string.IsNullOrWhiteSpace(record[0]))
                    continue;
                // Guid.Parse throws on an empty or malformed id, which fails the whole import.
                // showInReport is true for an empty cell, for "true" in any case, or for "1", so
                // "yes" gives false.
                rows.Add(new SummaryReportConfig.ProductConfig
                {
                    productId = Guid.Parse(field(0)),
                    categoryName = field(1),
                    name = field(2),
                    sizeMetric = field(3),
                    sizeImperial = field(4),
                    showInReport = field(5) == "" || field(5).Equals("true", StringComparison.OrdinalIgnoreCase) || field(5) == "1",
                    price = ParseNullable(field(6)),
                    weight = ParseNullable(field(7)),
                    additionalNotes = field(8)
                });
            }
            return rows;
        }

        private static float? ParseNullable(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            // A comma is read as a decimal point, so "12,5" gives 12.5. In comma-separated files
            // this reaches only quoted cells, since an unquoted comma has already split the field.
            return float.Parse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static List<List<string>> ParseRecords(string text)
        {
            var records = new List<List<string>>();
            var record = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            string headerLine = new StringReader(text).ReadLine() ?? "";
            // The separator is whichever of ';' and ',' splits the first line into more pieces,
            // with comma winning a tie: "productId;name;price" gives ';'.
            char separator = headerLine.Split(';').Length > headerLine.Split(',').Length ? ';' : ',';
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    // Inside quotes, a doubled quote is a literal quote and a single one ends
                    // quoting; separators and line breaks are kept as text.
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else field.Append(c);
                }
                else if (c == '"' && field.Length == 0) quoted = true;
                else if (c == separator) { record.Add(field.ToString()); field.Clear(); }
                else if (c == '\r') { }
                else if (c == '\n') { record.Add(field.ToString()); field.Clear(); records.Add(record); record = new List<string>(); }
                else field.Append(c);
            }
            // Flushes a last line that has no trailing newline. Text ending in a newline adds no
            // empty record, and empty text gives no records at all.
            if (field.Length > 0 || record.Count > 0)
            {
                record.Add(field.ToString());
                records.Add(record);
            }
            return records;
        }
    }
}
