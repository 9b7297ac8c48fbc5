using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace INTEGRACOES.Tests
{
    /// <summary>
    /// Os dados dos stand-ins (stubs/dados.json) e o que eles deixam na maquina
    /// </summary>
    static class Stubs
    {
        /// <summary>
        /// Read once, on first use of the class.
        /// </summary>
        public static readonly JObject Dados = JObject.Parse(File.ReadAllText(Arquivo("stubs/dados.json")));

        static string Arquivo(string relativo)
        {
            DirectoryInfo pasta = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the output folder until the file is found. If no folder up to the root
            // has it, Parent becomes null and this throws.
            while (!File.Exists(Path.Combine(pasta.FullName, relativo)))
            {
                pasta = pasta.Parent;
            }
            return Path.Combine(pasta.FullName, relativo);
        }

        /// <summary>
        /// O texto do PDF com o marcador que a impressora cups-pdf gerar a partir de "desde" (vazio se nenhum em 20 s)
        /// </summary>
        public static string TextoDoComprovante(DateTime desde, string marcador)
        {
            string pasta = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            // 100 rounds of 200 ms give about 20 s.
            for (int i = 0; i < 100; i++)
            {
                foreach (string pdf in Directory.Exists(pasta) ? Directory.GetFiles(pasta, "*.pdf") : new string[0])
                {
                    // PDFs older than "desde" are left from earlier prints and are skipped.
                    if (File.GetLastWriteTime(pdf) < desde)
                    {
                        continue;
                    }
                    // With "-" as the output name, pdftotext writes the text to standard output.
                    Process processo = Process.Start(new ProcessStartInfo("pdftotext", $"\"{pdf}\" -") { RedirectStandardOutput = true, UseShellExecute = false, StandardOutputEncoding = Encoding.UTF8 });
                    string texto = processo.StandardOutput.ReadToEnd();
                    processo.WaitForExit();
                    // Several new PDFs can exist; only the one holding the marker is returned.
                    if (texto.Contains(marcador))
                    {
                        return texto;
                    }
                }
                Thread.Sleep(200);
            }
            return "";
        }
    }
}
