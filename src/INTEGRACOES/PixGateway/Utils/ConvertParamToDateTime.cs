/*
 * Converts between date-time strings and offsets measured in seconds, and builds the date part of
 * daily log file names. ConvertToDateFormated picks a parse pattern from the input's length,
 * applies the hour offset returned by UTEIS.UteisForms.RetornaIntUTC, and writes dd/MM/yyyy
 * HH:mm:ss. The response builders and log printers run every date field through that method.
 */
using System;
using System.Globalization;

namespace PixGateway.Service
{
    class ConvertParamToDateTime
    {
        /// <summary>
        /// Adds prazo seconds to the current local time and writes ISO 8601 with milliseconds and
        /// offset; for example, 3600 gives one hour from now.
        /// </summary>
        public static string ConvertToString(double prazo)
        {
            var now = DateTime.Now;

            return now.AddSeconds(prazo).ToString("yyyy-MM-ddTHH:mm:ss.fffzzz");
        }

        /// <summary>
        /// DateTime.Parse uses the current culture and throws on unreadable input; expiracao is
        /// added as seconds.
        /// </summary>
        public static string ConvertCreatedToExpired(string criacao, double expiracao)
        {

            //Converte para DateTime o campo criacao e soma com o tempo de expiracao.
            DateTime convertCriacao = DateTime.Parse(criacao);

            return convertCriacao.AddSeconds(expiracao).ToString("yyyy-MM-ddTHH:mm:ss.fffzzz");
        }

        /// <summary>
        /// Formats now with a fixed pattern and parses it back with the same pattern, so the parse
        /// succeeds; the result has day and month in two digits and a four-digit year, joined by
        /// underscores, giving one log file per day.
        /// </summary>
        public static string ConvertToNameFile()
        {

            var dataConversao = DateTime.Now.ToString(@"dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

            var dataString = @"dd/MM/yyyy HH:mm:ss";
            var dateFormated = @"dd_MM_yyyy";

            DateTime.TryParseExact(dataConversao, dataString, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateConvertida);

            return dateConvertida.ToString(dateFormated);
        }

        public static string ConvertToDateFormated(string dateNotFormat)
        {

            DateTime dateOrigem = new DateTime();

            // Only the string's length selects the pattern; a string of a matching length but
            // another layout makes ParseExact throw FormatException.
            if (dateNotFormat.Length == 26) // ---> "2023-03-07 10:41:42.521177"
            {
                dateOrigem = DateTime.ParseExact(dateNotFormat, "yyyy-MM-dd HH:mm:ss.ffffff", null);
            }
            else if (dateNotFormat.Length == 28)
            {
                dateOrigem = DateTime.ParseExact(dateNotFormat, "yyyy-MM-dd'T'HH:mm:ss.ffzzz", null);
            }
            else if (dateNotFormat.Length == 29)
            {

                // Both layouts are 29 characters long: ISO dates start with a year digit, while
                // the GMT form starts with a weekday name.
                if (char.IsDigit(dateNotFormat[0]))
                {
                    dateOrigem = DateTime.ParseExact(dateNotFormat, "yyyy-MM-dd'T'HH:mm:ss.fffzzz", null);
                }
                else
                {
                    dateOrigem = DateTime.ParseExact(dateNotFormat, "ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture);
                }
            }
            else if (dateNotFormat.Length == 25)
            {
                dateOrigem = DateTime.ParseExact(dateNotFormat, "yyyy-MM-dd'T'HH:mm:sszzz", null);
            }
            else if (dateNotFormat.Length == 27)
            {
                dateOrigem = DateTime.ParseExact(dateNotFormat, "yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
            }
            else if (dateNotFormat.Length == 19)
            {
                dateOrigem = DateTime.ParseExact(dateNotFormat, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            }
            else
            {
                // Lengths not listed above come back unchanged, without the hour shift.
                return dateNotFormat;
            }

            // For patterns with zzz, ParseExact has already converted to local time before this
            // offset is added.
            int horaUTC = UTEIS.UteisForms.RetornaIntUTC();
            
            return dateOrigem.AddHours(horaUTC).ToString("dd/MM/yyyy HH:mm:ss"); // "03/04/2023 15:40:10";
        }
    }
}
