/*
 * Splits a string into tokens at a separator character (comma by default), tracking open and close
 * characters (parentheses by default) as nesting so separators inside a nested group stay in the
 * token. The constructor strips an outer pair when the text starts with the open character. Each
 * read call then consumes the next token and moves past its delimiter, and HasMore reports whether
 * any text remains.
 */
using System;
using System.Globalization;

namespace AppCore
{
    public class DelimitedReader {
        int position;
        string text;
        char openChar = '(';
        char separatorChar = ',';
        char closeChar = ')';

        public DelimitedReader(ref string text) {
            SetText(ref text);
        }

        public DelimitedReader(ref string text, char separator, char open, char close) {
            separatorChar = separator;
            openChar = open;
            closeChar = close;
            SetText(ref text);
        }

        public bool HasMore() {
            return position < text.Length;
        }

        public string ReadToken() {
            if (position >= text.Length) {
                return string.Empty;
            }
            int depth = 0;
            int end = position;
            for (; end < text.Length; end++) {
                // Only at depth zero does a separator or close end the token; e.g. "a(b,c),d"
                // yields "a(b,c)" then "d".
                if (depth == 0 && (text[end] == separatorChar || text[end] == closeChar)) {
                    break;
                }
                if (text[end] == openChar) {
                    depth++;
                } else if (text[end] == closeChar) {
                    depth--;
                }
            }
            string token;
            if (position == end) {
                token = string.Empty;
            } else {
                token = text.Substring(position, end - position);
            }

            // Skips the delimiter that ended the token; after the last token position can pass
            // Length, which both checks still treat as exhausted.
            position = end + 1;

            return token;
        }

        public double ReadDouble() {
            return Convert.ToDouble(ReadToken(), CultureInfo.InvariantCulture);
        }

        public int ReadInt() {
            return Convert.ToInt32(ReadToken());
        }

        public long ReadLong() {
            return Convert.ToInt64(ReadToken());
        }

        void SetText(ref string value) {
            // Removes the first and last characters, so "(1,2)" becomes "1,2".
            if (value.Length > 1 && value[0] == openChar) {
                text = value.Substring(1, value.Length - 2);
            } else {
                text = value;
            }
        }
    }
}
