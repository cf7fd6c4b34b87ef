/*
 * Reads rows of a rectangular string grid whose first row holds column headers. Create checks the
 * sheet and can transpose it first. It expands required and optional headers, including {{regex}}
 * patterns, against the header row and records the column index of each expanded header. Callers
 * step through data rows with Advance and read cells by header name through the indexer and typed
 * getters. An optional header with no column yields its value from the optional-headers
 * dictionary, and pattern headers let GetCollection gather a numbered series of columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;

namespace GameShared
{
    //This class facilitates reading data from excel that is in rectangular format.

    public class WorksheetReader
    {
        /// <summary>
		/// Column name is full name of the header.
		/// Value points to the header in the header name
		/// </summary>
		private Dictionary<string, string> m_optionalHeaders;
        /// <summary>
        /// Column index of each header-row cell that is in the expanded header set. The indexer
        /// ignores other columns.
        /// </summary>
        private Dictionary<string, int> m_columnIndexes;

        private string[,] m_worksheet;

        /// <summary>
        /// Starts at 0, the header row, so Advance must be called before reading the first data
        /// row.
        /// </summary>
        private int m_currRow;
        private int m_numRows;
        private int m_numCols;

        private string m_sheetName;

        private string m_lastReadColumn;

        /// <summary>
        /// Throws if the sheet is missing, has no rows, lacks a required header or pattern match,
        /// or repeats an indexed header.
        /// </summary>
        public static WorksheetReader Create(
            Dictionary<string, string[,]> i_worksheets,
            string i_sheet,
            HashSet<string> i_header,
            Dictionary<string, string> i_optionalHeaders = null,
			bool i_shouldTranspose = false)
        {
            var reader = new WorksheetReader();
            if (!i_worksheets.ContainsKey(i_sheet))
            {
                throw new Exception("Error! Worksheets dictionary is missing worksheet: " + i_sheet);
            }

            // Transposing replaces the entry in i_worksheets, so the caller's dictionary holds the
            // transposed grid afterwards.
            if (i_shouldTranspose) {
				i_worksheets[i_sheet] = Transpose(i_worksheets [i_sheet]);
			}

            string[,] importedSheet = i_worksheets[i_sheet];
            reader.m_numRows = importedSheet.GetLength(0);
            if (reader.m_numRows < 1)
            {
                throw new Exception(string.Format("Error! Worksheet {0} had no rows, not even a header row.", i_sheet));
            }

            reader.m_numCols = importedSheet.GetLength(1);

            // Without optional headers an empty map is used, so the indexer's fallback finds
            // nothing and an unknown key throws.
            reader.m_optionalHeaders = i_optionalHeaders == null ? new Dictionary<string, string>() : i_optionalHeaders;

            var expandedHeaders = ExpandHeaderSet(i_header, i_sheet, i_worksheets, reader.m_optionalHeaders);

            //read first row as headers and save them off
            for (int col = 0; col < reader.m_numCols; col++)
            {
                string hdr = importedSheet[0, col];
                if (hdr != null && expandedHeaders.Contains(hdr))
                {
                    try
                    {
                        // A header appearing twice in row 0 fails here only if it is an expanded
                        // header. Duplicates of other headers are ignored.
                        reader.m_columnIndexes.Add(hdr, col);
                    }
                    catch (Exception e)
                    {
                        throw new Exception(string.Format("Error: Column name is duplicated: {0}", hdr), e);
                    }
                }
            }

            reader.m_worksheet = importedSheet;
            reader.m_sheetName = i_sheet;
            return reader;
        }

		/// <summary>
		/// Takes header names and optional defaults for typeof(T) from WorksheetUtils and reads the
		/// sheet named by the instance's MainSheet.
		/// </summary>
		public static WorksheetReader Create<T>(Dictionary<string, string[,]> worksheets) where T : IStaticDataObject, new()
		{
			var obj = new T();
			var headersStr = new HashSet<string>();
			var optionalHeadersStr = new Dictionary<string, string>();
			WorksheetUtils.GetColumnHeaderNames(typeof(T), headersStr, optionalHeadersStr);

			return Create(worksheets,obj.MainSheet,headersStr,optionalHeadersStr);
		}

		public string GetCurrentRowName()
		{
			// Returns the first cell of the current row, which is the header row's first cell
			// before Advance is called.
			return m_worksheet[m_currRow, 0];
		}

        /// <summary>
        /// Moves to the next row whose first cell is non-empty and returns false once past the end.
        /// For example, from row 2 with rows 3 and 4 blank in column 0, it stops at row 5.
        /// </summary>
        public bool Advance()
        {
			m_currRow++;
			while(m_currRow < m_numRows)
			{
				if (!string.IsNullOrEmpty(m_worksheet[m_currRow, 0]))
				{
					return true;
				}
				m_currRow++;
			}
			return false;
        }

        /// <summary>
        /// Sets LastReadColumn even when the lookup fails. An indexed column returns the current
        /// row's cell, which may be null. Otherwise the key's optional-headers value is returned,
        /// and a key in neither throws.
        /// </summary>
        public string this[string key]
        {
            get
            {
				m_lastReadColumn = key;
                int colIndex;
                if (m_columnIndexes.TryGetValue(key, out colIndex))
                {
                    return m_worksheet[m_currRow, colIndex];
                }
                string optVal;
                if (m_optionalHeaders.TryGetValue(key, out optVal))
                {
                    return optVal;
                }

                throw new Exception(string.Format("Unable to find column {0} in either the standard or the optional columns.", key));
            }
        }

		public int GetColumnIndex(string key) {
			int colIndex;
			if(!m_columnIndexes.TryGetValue(key, out colIndex))
			{
				return -1;
			}
			return colIndex;
		}
		
		/// <summary>
		/// Only a null cell gives the default. An empty or non-boolean string makes bool.Parse
		/// throw.
		/// </summary>
		public bool GetBool (string i_key, bool i_bDefault = false)
		{
			string str = this [i_key];
			return (str == null) ? i_bDefault : bool.Parse (str);
		}

		/// <summary>
		/// As with GetBool, only a null cell falls back to the default.
		/// </summary>
		public int GetInt(string i_key, int i_bDefault = 0) {
			string str = this[i_key];
			return (str == null) ? i_bDefault : int.Parse (str);
		}

		/// <summary>
		/// Parses with the invariant culture, so the decimal separator must be a period.
		/// </summary>
		public float GetFloat(string i_key, float i_default = 0)
		{
			string str = this[i_key];
			return (str == null) ? i_default : float.Parse (str, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The default is taken as a float and widened to double.
		/// </summary>
		public double GetDouble(string i_key, float i_default = 0)
		{
			string str = this[i_key];
			return (str == null) ? i_default : Double.Parse (str, CultureInfo.InvariantCulture);
		}

		public DataID GetDataID(string i_key)
        {
            string str = this[i_key];
            // A null cell gives DataID.Invalid. Any other text, including an empty string, goes
            // through DataID.GetOrCreate.
            return str == null ? DataID.Invalid : DataID.GetOrCreate(str);
        }

        public string GetString(string i_key, string i_strDefault = "")
		{
			string str = this[i_key];
			return str ?? i_strDefault;
		}

		public string GetStringNotNull(string i_key){
			string str = this[i_key];
			if(str == null){
				throw new NullReferenceException();
			}
			return str;
		}

		/// <summary>
		/// Null and whitespace-only cells throw a missing-value error. Parsing is case-sensitive,
		/// and a parse failure is rethrown with the column name.
		/// </summary>
		public T GetEnum<T>(string i_key) where T : struct
		{
			var str = (this[i_key] ?? String.Empty).Trim();
			if (String.IsNullOrEmpty(str))
			{
				throw new Exception(string.Format("Missing required {0} in column {1}", typeof(T).Name, i_key));
			}
			try
			{
				return (T) Enum.Parse(typeof(T), str.Trim());
			}
			catch (Exception e)
			{
				throw new Exception(string.Format("Invalid {0} \"{1}\" in column {2}", typeof(T).Name, str, i_key), e);
			}
		}

		/// <summary>
		/// Returns the row-0 header texts matching the pattern, in column order, without reading
		/// any cells.
		/// </summary>
		public List<string> GetHeaderCollection(string i_header){
			var headerRegex = GetRegexForCompoundHeader(i_header);

			var output = new List<string>();

			for(var col=0; col < m_worksheet.GetLength(1);col++){
				var hdr = m_worksheet [0,col];
				if (hdr == null)
					continue;

				if(headerRegex.IsMatch(hdr)){
					output.Add(hdr);
				}
			}
			return output;
		}

		/// <summary>
		/// Reads the current row's cell for every column whose header matches the pattern, in
		/// column order. i_bStripNulls drops null and empty cells.
		/// </summary>
		public List<string> GetCollection(string i_header, bool i_bStripNulls = false)
		{
			var headerRegex = GetRegexForCompoundHeader(i_header);

			var output = new List<string>();

			for(var col=0; col < m_worksheet.GetLength(1);col++){
				var hdr = m_worksheet [0,col];
				if (hdr == null)
					continue;

				if(headerRegex.IsMatch(hdr)){
					// Goes through the indexer, so a matching header that Create did not index and
					// that is not an optional key throws here.
					var content = this[hdr];
					if(i_bStripNulls && (content==null || String.Empty == content)){
						continue;
					}
					output.Add(content);
				}
			}
			return output;
		}

		public List<T> GetCollection<T>(string i_header, bool i_bStripNulls = false) where T : IConvertible
		{
			var collection = GetCollection(i_header, i_bStripNulls);
			var result = new List<T>(collection.Count);
			foreach (var value in collection)
			{
				// Null cells become default(T), for example 0 for numbers. Other cells convert
				// with the invariant culture.
				result.Add(value != null ? (T) Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : default(T));
			}
			return result;
		}

		public List<T> GetCollectionEnum<T>(string i_header, bool i_bStripNulls) where T : IConvertible
		{
			var collection = GetCollection(i_header, i_bStripNulls);
			var result = new List<T>(collection.Count);
			foreach (var value in collection)
			{
				// Enum names are matched ignoring case, unlike GetEnum.
				result.Add(value != null ? (T) Enum.Parse(typeof(T), value, true) : default(T));
			}
			return result;
		}

		//given an ordered set of headers in the xls file and an ordered set of headers to expand, create 
		// a collection that brings all pattern headers matching the input pattern into the set
		private static HashSet<string> ExpandHeaderSet(HashSet<string> i_input, string i_sheet, Dictionary<string, string[,]> i_worksheets, Dictionary<string, string> i_optionalHeaders) 
		{
			// Optional headers are added before required ones. Both steps only add headers that
			// are present in row 0.
			var expandedSet = new HashSet<string>();

			//get current set of headers
			string[,] importedSheet = i_worksheets[i_sheet];
			var headers = new HashSet<string>();
			for (int col = 0; col < importedSheet.GetLength(1); col++)
			{
				if (importedSheet[0, col] != null)
				{
					headers.Add(importedSheet[0, col]);
				}
			}

			//find match for each optional regex
			AddOptionalHeadersToExpandedSet(i_sheet, i_optionalHeaders, expandedSet, headers);

			//find match for each input regex
			AddRequiredHeadersToExpandedSet(i_input, i_sheet, i_optionalHeaders, expandedSet, headers);

			return expandedSet;
		}

		private static void AddOptionalHeadersToExpandedSet(string i_sheet, Dictionary<string, string> i_optionalHeaders, HashSet<string> expandedSet, HashSet<string> headers)
		{
			foreach (var hdr in i_optionalHeaders.Keys)
			{
				if (headers.Contains (hdr))
				{
					expandedSet.Add (hdr);
				}
				else if (compoundHeader.Match (hdr).Success)
				{
					AddHeaderFromRegex(i_sheet, expandedSet, headers, hdr, true);
				}
			}
		}

		private static void AddRequiredHeadersToExpandedSet(HashSet<string> i_input, string i_sheet, Dictionary<string, string> i_optionalHeaders, HashSet<string> expandedSet, HashSet<string> headers)
		{
			foreach (var pattern in i_input) {
				var m = compoundHeader.Match (pattern);
				// A plain required header must exist in row 0, and a required pattern must match
				// at least one header.
				if (!m.Success) {
					//not a pattern, just add it
					if (!headers.Contains (pattern) && !expandedSet.Contains(pattern)) {
						throw new Exception (string.Format ("Error! Sheet {0}: Non-optional header: {1} was missing!", i_sheet, pattern));
					}
					else {
						expandedSet.Add (pattern);
					}
				} else {
					//pattern, find matches
					AddHeaderFromRegex(i_sheet, expandedSet, headers, pattern);
				}
			}
		}

		private static void AddHeaderFromRegex(
			string i_sheet,
			HashSet<string> expandedSet,
			HashSet<string> headers,
			string input_hdr,
			bool isOptional = false)
		{
			Regex headerRegex = GetRegexForCompoundHeader(input_hdr);
			// A header matching the regex anywhere in its text is added. The pattern is not
			// anchored unless it anchors itself.
			var matched = headers.Where(hdr => headerRegex.IsMatch(hdr)); 

			int numMatched = 0;
			foreach(var match in matched)
			{
				expandedSet.Add(match);
				++numMatched;
			}

			if (!isOptional && numMatched == 0)
			{
				throw new Exception(string.Format("Error! Sheet {0}: non-optional pattern header: {1} had no matches! Must have at least 1.", i_sheet, input_hdr));
			}
		}

		/// <summary>
		/// Uses the text between the double braces as a regex. For example, {{Cost \d+}} gives Cost
		/// \d+, which matches Cost 1 and Cost 12. Headers without the braces throw.
		/// </summary>
		public static Regex GetRegexForCompoundHeader(string header){
			var m = compoundHeader.Match (header);
			if (!m.Success) {
				throw new Exception (string.Format ("Error! column header pattern {0} was not formatted properly. Must be bracketed by {{ }}", header));
			}
			var pattern = m.Groups [1].Value;
			return new Regex (pattern);
		}

		/// <summary>
		/// Transpose a rectangular 2d array.
		/// </summary>
		/// <param name="initial"></param>
		/// <returns></returns>
		public static string[,] Transpose(string[,] initial){
			int rows = initial.GetLength(0);
			int cols = initial.GetLength(1);

			var output = new string[cols,rows];

			for(int rowIndex = 0; rowIndex < cols; rowIndex++){
				for(int colIndex = 0; colIndex < rows; colIndex++){
					output[rowIndex,colIndex] = initial[colIndex, rowIndex];
				}
			}

			return output;
		}

		/// <summary>
		/// Private, so instances come only from Create, which fills the remaining fields.
		/// </summary>
		WorksheetReader()
		{
			m_columnIndexes = new Dictionary<string, int>();
			m_currRow = 0;
		}

		/// <summary>
		/// Matches a whole string wrapped in {{ and }} and captures the inner text. It decides
		/// whether a header is a pattern.
		/// </summary>
		private static readonly Regex compoundHeader = new Regex(@"^\{\{(.+)\}\}$");

		public string[,] Worksheet {
			get {
				return m_worksheet;
			}
		}

		public int NumRows {
			get {
				return m_numRows;
			}
		}

		public int NumCols {
			get {
				return m_numCols;
			}
		}

		public int CurrentRow {
			get {
				return m_currRow;
			}
		}

		public string LastReadColumn {
			get {
				return m_lastReadColumn;
			}
		}

		public string SheetName {
			get {
				return m_sheetName;
			}
		}
    }
}
