namespace NextWay.Communication.Dispatcher.Client.ContentDataModels
{
    /// <summary>
    /// The content of a CyteNo RFQ outbox item: the request whose award is confirmed.
    /// </summary>
    public class CytenoRFQDispatcherContentData
    {
        public string CompanyCode { get; set; }

        public string RequestUniqueIdentifier { get; set; }
    }
}
