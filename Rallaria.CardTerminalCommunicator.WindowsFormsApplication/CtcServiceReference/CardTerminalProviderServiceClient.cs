/*
 * Client side of the service: each method passes its arguments unchanged to the channel that
 * ClientBase opens for the contract, and returns whatever the service replies. No method handles
 * errors, so faults and communication exceptions from a call reach the caller as they are.
 */
namespace Rallaria.CardTerminalCommunicator.WindowsFormsApplication.CtcServiceReference {
    
    
    /// <summary>
    /// The client of the service, over the client contract; it reuses the service's data contracts.
    /// </summary>
    public partial class CardTerminalProviderServiceClient : System.ServiceModel.ClientBase<ICardTerminalProviderService>, ICardTerminalProviderService {
        
        /// <summary>
        /// With no arguments, ClientBase takes the endpoint for this contract from the
        /// application's configuration file.
        /// </summary>
        public CardTerminalProviderServiceClient() {
        }
        
        public Rallaria.CardTerminalCommunicator.DataContract.GetCardTerminalProviderInfoResponse GetCardTerminalProviderInfo() {
            return base.Channel.GetCardTerminalProviderInfo();
        }
        
        /// <summary>
        /// The five values are sent as given: the transaction type travels as a plain int, and the
        /// hash is passed through without any check here.
        /// </summary>
        public Rallaria.CardTerminalCommunicator.DataContract.ExecuteTransactionResponse ExecuteTransaction(string transactionId, int amount, System.DateTime createdAt, int transactionTypeAsInt, string hash) {
            return base.Channel.ExecuteTransaction(transactionId, amount, createdAt, transactionTypeAsInt, hash);
        }
        
        public Rallaria.CardTerminalCommunicator.DataContract.GetCardTerminalStatusResponse GetCardTerminalStatus() {
            return base.Channel.GetCardTerminalStatus();
        }
        
        public Rallaria.CardTerminalCommunicator.DataContract.GetCardTerminalEventHistoryResponse GetCardTerminalEventHistory() {
            return base.Channel.GetCardTerminalEventHistory();
        }
        
        /// <summary>
        /// The newComPort flag is passed on exactly as the caller gives it.
        /// </summary>
        public Rallaria.CardTerminalCommunicator.DataContract.CloseConnectionResponse CloseConnection(bool newComPort) {
            return base.Channel.CloseConnection(newComPort);
        }
        
        public Rallaria.CardTerminalCommunicator.DataContract.CancelTransactionResponse CancelTransaction() {
            return base.Channel.CancelTransaction();
        }
        
        public Rallaria.CardTerminalCommunicator.DataContract.SetBankAuthorizationCodeResponse SetBankAuthorizationCode(string bankAuthorizationCode) {
            return base.Channel.SetBankAuthorizationCode(bankAuthorizationCode);
        }
        
        public Rallaria.CardTerminalCommunicator.DataContract.GetCurrentSerialPortResponse GetCurrentSerialPort() {
            return base.Channel.GetCurrentSerialPort();
        }
        
        /// <summary>
        /// The caller supplies the settings file path and the separator between key and value,
        /// along with the key and the new value.
        /// </summary>
        public Rallaria.CardTerminalCommunicator.DataContract.UpdateSettingResponse UpdateProviderSetting(string settingsFilePath, string property, string value, string propertyValueSeparator) {
            return base.Channel.UpdateProviderSetting(settingsFilePath, property, value, propertyValueSeparator);
        }
        
        /// <summary>
        /// This call and the two after it return no reply, so a caller learns of a failure only
        /// through an exception.
        /// </summary>
        public void PrintReceipt(string url) {
            base.Channel.PrintReceipt(url);
        }
        
        public void SetPrintReceipt(bool printReceipt) {
            base.Channel.SetPrintReceipt(printReceipt);
        }
        
        public void ResetTerminal() {
            base.Channel.ResetTerminal();
        }
    }
}
