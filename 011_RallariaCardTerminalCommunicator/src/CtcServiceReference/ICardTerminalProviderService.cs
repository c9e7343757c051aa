namespace Rallaria.CardTerminalCommunicator.WindowsFormsApplication.CtcServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="Rallaria.CardTerminalCommunicator.Contracts/", ConfigurationName="CtcServiceReference.ICardTerminalProviderService")]
    public interface ICardTerminalProviderService {
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/GetC" +
            "ardTerminalProviderInfo", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/GetC" +
            "ardTerminalProviderInfoResponse")]
        Rallaria.CardTerminalCommunicator.WindowsFormsApplication.CtcServiceReference.GetCardTerminalProviderInfoResponse GetCardTerminalProviderInfo();
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Execut" +
            "eTransaction", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Execut" +
            "eTransactionResponse")]
        Rallaria.CardTerminalCommunicator.WindowsFormsApplication.CtcServiceReference.ExecuteTransactionResponse ExecuteTransaction(string transactionId, int amount, System.DateTime createdAt, int transactionTypeAsInt, string hash);
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/GetC" +
            "ardTerminalStatus", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/GetC" +
            "ardTerminalStatusResponse")]
        Rallaria.CardTerminalCommunicator.WindowsFormsApplication.CtcServiceReference.GetCardTerminalStatusResponse GetCardTerminalStatus();
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/GetC" +
            "ardTerminalEventHistory", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/GetC" +
            "ardTerminalEventHistoryResponse")]
        Rallaria.CardTerminalCommunicator.WindowsFormsApplication.CtcServiceReference.GetCardTerminalEventHistoryResponse GetCardTerminalEventHistory();
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Close" +
            "Connection", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Close" +
            "ConnectionResponse")]
        Rallaria.CardTerminalCommunicator.WindowsFormsApplication.CtcServiceReference.CloseConnectionResponse CloseConnection(bool newComPort);
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Cance" +
            "lTransaction", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Cance" +
            "lTransactionResponse")]
        Rallaria.CardTerminalCommunicator.WindowsFormsApplication.CtcServiceReference.CancelTransactionResponse CancelTransaction();
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/SetBa" +
            "nkAuthorizationCode", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/SetBa" +
            "nkAuthorizationCodeResponse")]
        Rallaria.CardTerminalCommunicator.WindowsFormsApplication.CtcServiceReference.SetBankAuthorizationCodeResponse SetBankAuthorizationCode(string bankAuthorizationCode);
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/GetCu" +
            "rrentSerialPort", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/GetCu" +
            "rrentSerialPortResponse")]
        Rallaria.CardTerminalCommunicator.WindowsFormsApplication.CtcServiceReference.GetCurrentSerialPortResponse GetCurrentSerialPort();
        
        [System.ServiceModel.OperationContractAttribute(Action="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Updat" +
            "eProviderSetting", ReplyAction="Rallaria.CardTerminalCommunicator.Contracts/ICardTerminalProviderService/Updat" +
            "eProviderSettingResponse")]
        Rallaria.CardTerminalCommunicator.WindowsFormsApplication.CtcServiceReference.UpdateSettingResponse UpdateProviderSetting(string settingsFilePath, string property, string value, string propertyValueSeparator);
        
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
