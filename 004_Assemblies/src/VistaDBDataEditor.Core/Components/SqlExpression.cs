/*
 * Holds the SQL keywords and punctuation used to build migration scripts, plus helpers that turn
 * cell values into SQL literal text. ValidateNCharValue quotes strings and splices low control
 * characters in as NChar calls. ValidateBlobValue writes bytes as a hex literal.
 * ValidateNumericValue and ValidateDateTimeValue format numbers and dates for a target culture.
 * The numeric helper keeps one cached culture in a static field that every call shares.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows.Forms;


using VistaDB.Diagnostic;

namespace DBStructure
{
    /// <summary>
    ///   Class with SQL script commands
    /// </summary>
    public static class SqlExpressions
    {
        // Sql expressons
        #region Fields

        private static CultureInfo sqlCulture;

        /// <summary>
        /// These keywords are appended verbatim by the script builders, so changing a value changes
        /// every generated script.
        /// </summary>
        public const string Create = "CREATE";
        public const string Alter = "ALTER";
        public const string DataBase = "DATABASE";
        public const string Password = "PASSWORD";
        public const string PageSize = "PAGE SIZE";
        public const string LCID = "LCID";
        public const string CaseSensitive = "CASE SENSITIVE";
        public const string Description = "DESCRIPTION";
        public const string Check = "CHECK";
        public const string Caption = "CAPTION";
        public const string Default = "DEFAULT";
        public const string Table = "TABLE";
        public const string Null = "NULL";
        public const string NotNull = "NOT NULL";
        public const string ReadOnly = "READ ONLY";
        public const string NotReadOnly = "NOT READ ONLY";
        public const string Encrypted = "ENCRYPTED";
        public const string NotEncrypted = "NOT ENCRYPTED";
        public const string Packed = "PACKED";
        public const string NotPacked = "NOT PACKED";
        public const string Identity = "IDENTITY";
        public const string CodePage = "CODE PAGE";
        public const string Into = "INTO";
        public const string Column = "COLUMN";
        public const string Values = "VALUES";
        public const string Constraint = "CONSTRAINT";
        public const string PrimaryKey = "PRIMARY KEY";
        public const string Unique = "UNIQUE";
        public const string Clustered = "CLUSTERED";
        public const string NotClustered = "NONCLUSTERED";
        public const string Ascending = "ASC";
        public const string Descending = "DESC";
        public const string Add = "ADD";
        public const string ForeignKey = "FOREIGN KEY";
        public const string References = "REFERENCES";
        public const string OnDelete = "ON DELETE";
        public const string OnUpdate = "ON UPDATE";
        public const string OnInsert = "ON INSERT";
        public const string NoAction = "NO ACTION";
        public const string Cascade = "CASCADE";
        public const string SetNull = "SET NULL";
        public const string SetDefault = "SET DEFAULT";
        public const string SetCheckViewOff = "SET CHECK VIEW OFF";
        /// <summary>
        /// The trailing space is part of the constant, so callers append the table name directly
        /// after it.
        /// </summary>
        public const string SetIdentityInsert = "SET IDENTITY_INSERT ";
        public const string BlobHeader = "0x";
        public const string Insert = "INSERT";
        public const string Update = "UPDATE";
        public const string Delete = "DELETE";
        public const string Index = "INDEX";
        public const string On = "ON";
        public const string Off = "OFF";
        public const string Drop = "DROP";
        public const string View = "VIEW";

        public const char Space                 = ' ';
        public const char OpenSquareBracket     = '[';
        public const char CloseSquareBracket    = ']';
        public const char OpenBracket           = '(';
        public const char CloseBracket          = ')';
        public const char Comma                 = ',';
        public const char SingleQuote           = '\'';
        public const char Semicolon             = ';';
        public const char Plus                  = '+';

        public const string True                = "TRUE";
        public const string False               = "FALSE";
        public const string FTS                 = "FULLTEXT";
        #endregion

        /// <summary>
        /// Process all non-ASCII characters in the input string to form correct SQL expression with
        ///     builtin NCHAR function
        /// </summary>
        /// <param name="inputString">Source string</param>
        /// <returns>SQL-convertible string</returns>
        /// <example>prior to use in SQL expression string must be enclosed into single quatation marks</example>
        public static string ValidateNCharValue(string inputString)
        {
            // A null input yields null rather than a quoted literal, while an empty string yields
            // two single quotes.
            if (inputString == null)
                return null;

            StringBuilder sb = new StringBuilder();
            bool first = true;
            bool hasNChar = false;
            int count = inputString.Length;

            if (count == 0)
                sb.Append(SqlExpressions.SingleQuote);

            // Characters with a code below 21 become NChar(n) calls joined by +, and all other
            // characters stay inside quoted runs. For example, "ab", newline (10), "cd" gives
            // 'ab'+NChar(10)+'cd'. The result already carries its own quotes.
            for (int i = 0; i < count; i++)
            {
                char ch = inputString[i];
                int  ival = ch;
                if (ival < 21)
                {
                    // At index 0 there is no open quoted run to close, so "\tx" starts directly
                    // with NChar(9) and yields NChar(9)+'x'.
                    if (i != 0)
                    {
                        // Consecutive control characters are chained as NChar(9)+NChar(9) with no
                        // empty quoted run between them.
                        if (!hasNChar)
                            sb.Append(SqlExpressions.SingleQuote);
                        sb.Append(SqlExpressions.Plus);
                    }
                    sb.Append("NChar(");
                    sb.Append(ival);
                    sb.Append(SqlExpressions.CloseBracket);
                    hasNChar = true;
                    first = false;
                }
                else
                {
                    // After an NChar call, a new quoted run is opened with +' before the ordinary
                    // character.
                    if (hasNChar)
                    {
                        sb.Append(SqlExpressions.Plus);
                        sb.Append(SqlExpressions.SingleQuote);
                    }
                    if (first)
                        sb.Append(SqlExpressions.SingleQuote);
                    // Single quotes are doubled, so it's becomes 'it''s'.
                    if (ch == SqlExpressions.SingleQuote)
                        sb.Append(SqlExpressions.SingleQuote);
                    sb.Append(ch);
                    first = false;
                    hasNChar = false;
                }
            }
            // The closing quote is added only when the text ends inside a quoted run; a string
            // ending in a control character ends with its NChar call.
            if (!hasNChar)
                sb.Append(SqlExpressions.SingleQuote);

            return sb.ToString();
        }
        /// <summary>
        /// Convert value from the source array to hex-decoded string, convertible to BLOB value
        /// </summary>
        /// <param name="cellValue">Array of bytes</param>
        /// <returns>Hex-decoded string</returns>
        /// <example>0x12345ABC813D</example>
        public static string ValidateBlobValue(object cellValue)
        {
            if (cellValue == null)
                return null;
            
            // The as cast yields null for anything other than byte[], and the assertion flags this
            // only in debug builds.
            byte[] blobArray = cellValue as byte[];
            Debug.Assert(blobArray != null, "Can't convert object to byteArray");
            StringBuilder sb = new StringBuilder();
            sb.Append(SqlExpressions.BlobHeader);
            // Each byte becomes two uppercase hex digits after the 0x header, so {0x0A, 0xFF}
            // gives 0x0AFF and an empty array gives just 0x.
            for (int i = 0, j = blobArray.Length; i < j; ++i)
                sb.Append(blobArray[i].ToString("X2"));
            return sb.ToString();
        }
        /// <summary>
        /// Convert any supported numeric type in number, representing it in US culture
        /// </summary>
        /// <param name="cellValue">Source numeric value</param>
        /// <param name="culture">Culture of the target database</param>
        /// <returns>Number in US format</returns>
        /// <example>12345.54</example>
        public static string ValidateNumericValue(object cellValue, CultureInfo culture)
        {
            // The cached culture is rebuilt only when the target LCID changes, so repeated calls
            // for one database reuse it.
            if (sqlCulture == null || sqlCulture.LCID != culture.LCID)
            {
                sqlCulture = new CultureInfo(culture.LCID);
                // A freshly constructed CultureInfo is writable, which allows the decimal
                // separator to be forced to a dot. For example, 1234.5 for LCID 1031 is written as
                // 1234.5 rather than 1234,5.
                sqlCulture.NumberFormat.NumberDecimalSeparator = ".";
            }
            return Convert.ToString(cellValue, sqlCulture.NumberFormat);
        }
        /// <summary>
        /// Convert any date-time value to string, representing it in the target database culture
        /// </summary>
        /// <param name="value">Source value</param>
        /// <param name="cultureInfo">Culture of the target database</param>
        /// <returns>DateTime string enclosed with single quotes</returns>
        /// <example>'20/10/2005 9:25:13 AM'</example>
        public static string ValidateDateTimeValue(object value, CultureInfo cultureInfo)
        {
            if (value == null)
                return null;
			// Values are first converted with Convert.ToDateTime and then formatted with the
			// target culture's date-time patterns, so the literal follows that culture's day and
			// month order.
			DateTime tmpDate = Convert.ToDateTime(value);
            StringBuilder sb = new StringBuilder();
            sb.Append(SqlExpressions.SingleQuote);
            sb.Append(tmpDate.ToString(cultureInfo.DateTimeFormat));
            sb.Append(SqlExpressions.SingleQuote);
            return sb.ToString();
        }
    }
}
