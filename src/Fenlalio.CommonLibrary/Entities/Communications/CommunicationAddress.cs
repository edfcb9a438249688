/*
 * Recipient addresses and outbox items as the RFQ dispatcher reads them. An address holds a type
 * and named fields, and the dispatcher keeps only FenlalioICyteNoCompanyCode addresses, sending
 * the Default field's value as the VAT code.
 */
namespace Fenlalio.CommonLibrary.Entities.Communications
{
    public enum CommunicationAddressTypeEnum
    {
        FenlalioICyteNoCompanyCode
    }

    public enum AddressFieldNameEnum
    {
        Default
    }

    public class CommunicationAddressField
    {
        public AddressFieldNameEnum Name { get; set; }

        public string Value { get; set; }
    }

    public class CommunicationAddress
    {
        public CommunicationAddressTypeEnum Type { get; set; }

        public EntityList<CommunicationAddressField> Fields { get; set; }
    }

    public class OutboxItem
    {
        /// <summary>
        /// The item's content, serialized XML of the dispatcher's content model.
        /// </summary>
        public string ContentData { get; set; }
    }
}
