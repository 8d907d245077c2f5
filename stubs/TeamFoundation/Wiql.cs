// Stand-in for the team server's work item query language (WIQL) as this project's queries use
// it: SELECT fields FROM WorkItems [WHERE field = value | field IN (values) [AND ...]]. Fields are
// [bracketed] or bare names or reference names in any letter case; values are 'text' or numbers.
// Macros such as @Project are not expanded here: the caller puts the project's name in their place.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    internal sealed class Wiql
    {
        private static readonly Regex Token = new Regex(
            @"\[(?<field>[^\]]+)\]|'(?<text>(?:[^']|'')*)'|(?<word>[@\w.]+)|(?<symbol>[(),=])|\S");

        private readonly List<Match> tokens;
        private readonly WorkItemStore store;
        private int position;

        private Wiql(string wiql, WorkItemStore store)
        {
            tokens = Token.Matches(wiql).Cast<Match>().ToList();
            this.store = store;
        }

        public List<FieldDefinition> Fields { get; } = new List<FieldDefinition>();

        // Each condition: a field and the values it may equal; all conditions must hold.
        private List<KeyValuePair<FieldDefinition, List<string>>> Conditions { get; } =
            new List<KeyValuePair<FieldDefinition, List<string>>>();

        public static Wiql Parse(string wiql, WorkItemStore store)
        {
            Wiql query = new Wiql(wiql, store);
            query.Expect("select");
            do
            {
                query.Fields.Add(query.ReadField());
            }
            while (query.Accept(","));

            query.Expect("from");
            query.Expect("workitems");
            if (query.Accept("where"))
            {
                do
                {
                    FieldDefinition field = query.ReadField();
                    List<string> values = new List<string>();
                    if (query.Accept("="))
                    {
                        values.Add(query.ReadValue());
                    }
                    else
                    {
                        query.Expect("in");
                        query.Expect("(");
                        do
                        {
                            values.Add(query.ReadValue());
                        }
                        while (query.Accept(","));

                        query.Expect(")");
                    }

                    query.Conditions.Add(new KeyValuePair<FieldDefinition, List<string>>(field, values));
                }
                while (query.Accept("and"));
            }

            if (query.position < query.tokens.Count)
            {
                throw query.Error("the end of the query");
            }

            return query;
        }

        public bool Matches(WorkItem item) =>
            Conditions.All(condition =>
            {
                string referenceName = condition.Key.ReferenceName;
                object value = item.Fields.Contains(referenceName) ? item.Fields[referenceName].Value : null;
                string text = Convert.ToString(value, CultureInfo.InvariantCulture);
                return value != null && condition.Value.Any(v => string.Equals(v, text, StringComparison.OrdinalIgnoreCase));
            });

        private bool Accept(string word)
        {
            Match token = position < tokens.Count ? tokens[position] : null;
            if (token != null && (token.Groups["word"].Success || token.Groups["symbol"].Success)
                && string.Equals(token.Value, word, StringComparison.OrdinalIgnoreCase))
            {
                position++;
                return true;
            }

            return false;
        }

        private void Expect(string word)
        {
            if (!Accept(word))
            {
                throw Error(word.ToUpperInvariant());
            }
        }

        private FieldDefinition ReadField()
        {
            Match token = position < tokens.Count ? tokens[position] : null;
            Group name = token?.Groups["field"].Success == true ? token.Groups["field"] : token?.Groups["word"];
            if (name == null || !name.Success)
            {
                throw Error("a field name");
            }

            position++;
            return store.FindField(name.Value.Trim())
                ?? throw new InvalidOperationException($"The query names the field '{name.Value}', which the server does not have.");
        }

        private string ReadValue()
        {
            Match token = position < tokens.Count ? tokens[position] : null;
            if (token?.Groups["text"].Success == true)
            {
                position++;
                return token.Groups["text"].Value.Replace("''", "'");
            }

            if (token?.Groups["word"].Success == true && !token.Value.StartsWith("@", StringComparison.Ordinal))
            {
                position++;
                return token.Value;
            }

            throw Error("a value ('text' or a number)");
        }

        private Exception Error(string expected)
        {
            string found = position < tokens.Count ? "'" + tokens[position].Value + "'" : "the end";
            return new InvalidOperationException($"The query is not valid: expected {expected} but found {found}.");
        }
    }
}
