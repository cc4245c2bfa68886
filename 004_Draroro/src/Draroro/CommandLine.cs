using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Draroro
{
    public static class CommandLine
    {
        public static string[] Split(string Text)
        {
            List<string> arguments = new List<string>();
            if (!string.IsNullOrWhiteSpace(Text))
            {
                StringBuilder sb = new StringBuilder();

                bool quote = false;
                bool lastQuote = false;
                int i;
                for (i = 0; i < Text.Length; i++)
                {
                    char c = Text[i];

                    if (c == '\"')
                    {
                        if (quote && (i + 1) < Text.Length && Text[i + 1] == '\"')
                        {
                            sb.Append('"');
                            i++;
                        }
                        else
                        {
                            quote = !quote;
                        }

                        lastQuote = true;
                    }
                    else if (char.IsWhiteSpace(c) && !quote)
                    {
                        if (lastQuote)
                        {
                            arguments.Add(sb.ToString());
                            sb.Length = 0;
                            lastQuote = false;
                        }
                    }
                    else
                    {
                        sb.Append(c);
                        lastQuote = true;
                    }
                }

                if (lastQuote)
                {
                    arguments.Add(sb.ToString());
                }
            }

            return arguments.ToArray();
        }

        public static string Join(IEnumerable<string> Arguments)
        {
            List<string> Output = new List<string>();
            foreach (string Argument in Arguments)
            {
                string Encoded = Argument ?? string.Empty;
                if (Encoded.Length == 0 || Encoded.IndexOf('"') >= 0 || Encoded.IndexOfAny(new[] { ' ', '\t' }) >= 0)
                {
                    Output.Add("\"" + Encoded.Replace("\"", "\"\"") + "\"");
                }
                else
                {
                    Output.Add(Encoded);
                }
            }

            return string.Join(" ", Output);
        }
    }
}
