namespace Rallaria.CardTerminalCommunicator.WindowsFormsApplication.CtcServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="Rallaria.CardTerminalCommunicator.Contracts/", ConfigurationName="CtcServiceReference.ICardTerminalProviderService")]
    public interface ICardTerminalProviderService {
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/GetC" +
            "ardTerminalProviderInfo", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/GetC" +
            "ardTerminalProviderInfoResponse")]
        Rallaria.CardTerminalCommunicator.DataContract.GetCardTerminalProviderInfoResponse GetCardTerminalProviderInfo();
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Execut" +
            "eTransaction", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Execut" +
            "eTransactionResponse")]
        Rallaria.CardTerminalCommunicator.DataContract.ExecuteTransactionResponse ExecuteTransaction(string transactionId, int amount, System.DateTime createdAt, int transactionTypeAsInt, string hash);
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/GetC" +
            "ardTerminalStatus", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/GetC" +
            "ardTerminalStatusResponse")]
        Rallaria.CardTerminalCommunicator.DataContract.GetCardTerminalStatusResponse GetCardTerminalStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/GetC" +
            "ardTerminalEventHistory", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/GetC" +
            "ardTerminalEventHistoryResponse")]
        Rallaria.CardTerminalCommunicator.DataContract.GetCardTerminalEventHistoryResponse GetCardTerminalEventHistory();
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Close" +
            "Connection", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Close" +
            "ConnectionResponse")]
        Rallaria.CardTerminalCommunicator.DataContract.CloseConnectionResponse CloseConnection(bool newComPort);
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Cance" +
            "lTransaction", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Cance" +
            "lTransactionResponse")]
        Rallaria.CardTerminalCommunicator.DataContract.CancelTransactionResponse CancelTransaction();
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/SetBa" +
            "nkAuthorizationCode", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/SetBa" +
            "nkAuthorizationCodeResponse")]
        Rallaria.CardTerminalCommunicator.DataContract.SetBankAuthorizationCodeResponse SetBankAuthorizationCode(string bankAuthorizationCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/GetCu" +
            "rrentSerialPort", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/GetCu" +
            "rrentSerialPortResponse")]
        Rallaria.CardTerminalCommunicator.DataContract.GetCurrentSerialPortResponse GetCurrentSerialPort();
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Updat" +
            "eProviderSetting", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Updat" +
            "eProviderSettingResponse")]
        Rallaria.CardTerminalCommunicator.DataContract.UpdateSettingResponse UpdateProviderSetting(string settingsFilePath, string property, string value, string propertyValueSeparator);
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Print" +
            "Receipt", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Print" +
            "ReceiptResponse")]
        void PrintReceipt(string url);
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/SetPr" +
            "intReceipt", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/SetPr" +
            "intReceiptResponse")]
        void SetPrintReceipt(bool printReceipt);
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Reset" +
            "Terminal", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Reset" +
            "TerminalResponse")]
        void ResetTerminal();
    }
}
