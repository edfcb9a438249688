/*
 * Builds one outbox item from the command line and sends it through CyteNoRFQDispatcherAgent
 * inside a BusinessTransaction. The first argument is the request identifier, and every later
 * argument becomes a company-code recipient. A successful send exits with 0, any exception with 1,
 * and too few arguments with 2.
 */
using System;
using System.Linq;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.CommonLibrary.Helpers;
using Fenlalio.Communication.Library.RalroRel.Dispatchers;
using NextWay.Communication.Dispatcher.Client.ContentDataModels;

namespace Example
{
    /// <summary>
    /// The dispatcher service's part: sends one CyteNo RFQ outbox item.
    /// Usage: mono Example.exe REQUEST_IDENTIFIER COMPANY_CODE...
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // At least a request identifier and one company code are needed, and 2 keeps a usage
            // error apart from a failed send.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: Example.exe REQUEST_IDENTIFIER COMPANY_CODE...");
                return 2;
            }

            // The content is written with no namespace and default writer settings. SendItem reads
            // only RequestUniqueIdentifier from it, so CompanyCode carries just the first code.
            var item = new OutboxItem()
            {
                ContentData = XmlHelper.SerializeEntityToXML(new CytenoRFQDispatcherContentData() { RequestUniqueIdentifier = args[0], CompanyCode = args[1] })
            };
            // Skip(1) keeps the identifier out of the recipients, so "R1 A B" gives the two
            // addresses A and B. The type and the Default field are what SendItem filters on and
            // reads.
            var recipients = args.Skip(1).Select(companyCode => new CommunicationAddress()
            {
                Type = CommunicationAddressTypeEnum.FenlalioICyteNoCompanyCode,
                Fields = new EntityList<CommunicationAddressField>() { new CommunicationAddressField() { Name = AddressFieldNameEnum.Default, Value = companyCode } }
            }).ToList();
            var applicationInfo = new ApplicationInfo() { ClientApplicationName = CommonSettings.ApplicationName, ClientApplicationDateTime = DateTime.UtcNow };

            try
            {
                // Disposing clears the thread's current transaction even when SendItem throws.
                using (new BusinessTransaction(CommonSettings.SystemUserCode, applicationInfo, new SessionInfo() { ResponsibleUser = CommonSettings.SystemUserCode }, new ProcessInfo(), false))
                {
                    new CyteNoRFQDispatcherAgent().SendItem(item, recipients, true);
                }
                Console.WriteLine("Sent " + args[0] + " to " + String.Join(", ", args.Skip(1)));
                return 0;
            }
            catch (Exception e)
            {
                // Every failure lands here, from the service's refusals to missing settings or an
                // unreachable endpoint.
                Console.WriteLine("Not sent: " + e.Message);
                return 1;
            }
        }
    }
}
