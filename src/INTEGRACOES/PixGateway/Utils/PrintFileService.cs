/*
 * Writes payment results either as an appended block in a daily text log or as a summary on the
 * console. PrintLog gets its file name from ConvertParamToDateTime.ConvertToNameFile, so all calls
 * on the same day append to one file. It catches every failure and only reports it on the console,
 * so callers never see a logging error. Both methods print "Nao informado" for missing values and
 * send dates through ConvertToDateFormated.
 */
using PixGateway.Entity;
using System;
using System.IO;

namespace PixGateway.Service
{
    public class PrintFileService
    {
        public static void PrintLog(LogParams logParams)
        {

            // A null logParams and any error while writing or formatting end in the catch below,
            // which prints the message and carries on. A block that fails partway can leave a
            // partial entry in the file.
            try
            {

                if (logParams != null)
                {
                    // The true argument opens the file in append mode and creates it if it does
                    // not exist.
                    using (StreamWriter file = new StreamWriter($"C:/Dropbox/Sistemas/Desenvolvimento/PixGateway/Logs/PixGatewayLog_{ConvertParamToDateTime.ConvertToNameFile()}.txt", true))
                    {
                        file.WriteLine("\n----------------------------------");
                        // Uses the current culture's default date format, not the dd/MM/yyyy
                        // format used for the response dates.
                        file.WriteLine("Data e Hora Registro Log: " + DateTime.Now.ToString());
                        file.WriteLine("Integradora: " + (logParams.integradora == null ? "Nao informado" : logParams.integradora));
                        file.WriteLine("Status Code: " + (logParams.status_code == null ? "Nao informado" : logParams.status_code));
                        file.WriteLine("Status da Requisição: " + (logParams.status_request == null ? "Nao informado" : logParams.status_request));
                        file.WriteLine("Mensagem: " + (logParams.mensagem == null ? "Nao informado" : logParams.mensagem));
                        file.WriteLine("Erro: " + (logParams.error == null ? "Nao informado" : logParams.error));

                        if (logParams.response != null)
                        {
                            file.WriteLine("Response: ");
                            file.WriteLine("     Id: " + (logParams.response.uuid == null ? "Nao informado" : logParams.response.uuid));
                            file.WriteLine("     Status: " + (logParams.response.status == null ? "Nao informado" : logParams.response.status));
                            file.WriteLine("     Status Detalhe: " + (logParams.response.status_detail == null ? "Nao informado" : logParams.response.status_detail));
                            file.WriteLine("     Descrição: " + (logParams.response.description == null ? "Nao informado" : logParams.response.description));
                            file.WriteLine("     PSP: " + (logParams.response.PSP == null ? "Nao informado" : logParams.response.PSP));
                            file.WriteLine("     Wallet: " + (logParams.response.wallet == null ? "Nao informado" : logParams.response.wallet));
                            // ConvertToDateFormated reformats only the lengths it recognises; any
                            // other string is printed as stored.
                            file.WriteLine("     Data de criação:              " + (logParams.response.date_created == null ? "Nao informado" : ConvertParamToDateTime.ConvertToDateFormated(logParams.response.date_created)));
                            file.WriteLine("     Data de aprovação:            " + (logParams.response.date_approved == null ? "Nao informado" : ConvertParamToDateTime.ConvertToDateFormated(logParams.response.date_approved)));
                            file.WriteLine("     Data de ultima atualização:   " + (logParams.response.date_last_updated == null ? "Nao informado" : ConvertParamToDateTime.ConvertToDateFormated(logParams.response.date_last_updated)));
                            file.WriteLine("     Data de expiração:            " + (logParams.response.date_of_expiration == null ? "Nao informado" : ConvertParamToDateTime.ConvertToDateFormated(logParams.response.date_of_expiration)));
                            // An amount of exactly 0 counts as not given. The separators come from
                            // the current culture; under en-US, 1234.5 prints as "1,234.50".
                            file.WriteLine("     Valor da Transação: " + (logParams.response.transaction_amount == 0 ? "Nao informado" : logParams.response.transaction_amount.ToString("##,##0.00")));
                            file.WriteLine("\n     QrCode: " + (logParams.response.qr_code == null ? "Nao informado" : logParams.response.qr_code));
                        }

                        file.WriteLine("----------------------------------");
                        file.Close();
                    }
                }
                else
                {
                    throw new Exception("Erro ao registrar Log com o metodo PrintLog");
                }

            }
            catch (Exception err)
            {
                Console.WriteLine("Erro inesperado: " + err.Message);
            }
        }

        /// <summary>
        /// Unlike PrintLog, this has no try block, so exceptions reach the caller. Concatenation
        /// prints a null string field as empty text; only the dates get the "Nao informado" text.
        /// </summary>
        public static void PrintConsoleInfo(Response pagamento)
        {

            Console.WriteLine("\n------------------------\n");
            Console.WriteLine("Id: " + pagamento.uuid);
            Console.WriteLine("Status: " + pagamento.status);
            Console.WriteLine("Status Detail: " + pagamento.status_detail);
            Console.WriteLine("Date Created: " + (pagamento.date_created == null ? "Nao informado" : ConvertParamToDateTime.ConvertToDateFormated(pagamento.date_created)));
            Console.WriteLine("Date Approved: " + (pagamento.date_approved == null ? "Nao informado" : ConvertParamToDateTime.ConvertToDateFormated(pagamento.date_approved)));
            Console.WriteLine("Date Last Updated: " + (pagamento.date_last_updated == null ? "Nao informado" : ConvertParamToDateTime.ConvertToDateFormated(pagamento.date_last_updated)));
            Console.WriteLine("Date of Expiration: " + (pagamento.date_of_expiration == null ? "Nao informado" : ConvertParamToDateTime.ConvertToDateFormated(pagamento.date_of_expiration)));
            Console.WriteLine("Description: " + pagamento.description);
            // Printed with the default ToString, so 0 appears as a number rather than as "Nao
            // informado".
            Console.WriteLine("Transaction Amount: " + pagamento.transaction_amount.ToString());
            Console.WriteLine("     QR Code Copia e Cola: " + pagamento.qr_code);
            Console.WriteLine("\n------------------------\n");
        }
    }
}
