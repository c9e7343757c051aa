/*
 * Exposes card terminal operations as a per-session WCF service whose constructor picks a provider
 * from the configured terminal type. Instance methods forward their arguments to that provider and
 * wrap its results in response contracts, mostly through the Convert extension methods. A static
 * Close reaches the provider without a service instance, and UpdateProviderSetting writes a
 * settings file only when its path resolves under the application's base directory.
 */
using System.ServiceModel;
using Rallaria.CardTerminalCommunicator.Constants;
using Rallaria.CardTerminalCommunicator.Contracts;
using Rallaria.CardTerminalCommunicator.DataContract;
using Rallaria.CardTerminalCommunicator.Model;


namespace Rallaria.CardTerminalCommunicator.Service
{
    using System.IO;
    using System;
    using CardTerminalProvider.Base;
    using CardTerminalProvider.Connect2t;
    using CardTerminalProvider.Host2tProvider;
    using HardwareHelper;
    using UpdateHelper;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class CardTerminalProviderService : ICardTerminalProviderService
    {
        /// <summary>
        /// Set once in the constructor from the terminal type, and every instance method delegates
        /// to it.
        /// </summary>
        private ICardTerminalProvider _cardTerminalProvider;

        public CardTerminalProviderService()
        {
            // With the application folder as the working directory, relative paths used afterwards
            // resolve against it rather than the host process's start directory.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            var terminalType = Terminal.GetTerminalProviderType();

            // Only HOST2T and CONNECT2T are mapped; any other terminal type leaves the provider null,
            // and every instance call below then throws a NullReferenceException.
            switch (terminalType)
            {
                case (CardTerminalType.HOST2T):
                    _cardTerminalProvider = Host2tCardTerminalProvider.GetSingleton();
                    break;

                case (CardTerminalType.CONNECT2T):
                    _cardTerminalProvider = Connect2TCardTerminalProvider.GetSingleton();
                    break;
            }
        }

        /// <summary>
        /// Resolves the terminal type again and closes that provider's connection without needing a
        /// service instance. For an unmapped terminal type it does nothing.
        /// </summary>
        public static void Close(bool newComPort)
        {
            var terminalType = Terminal.GetTerminalProviderType();

            switch (terminalType)
            {
                case (CardTerminalType.HOST2T):
                    Host2tCardTerminalProvider.GetSingleton().CloseConnection(newComPort);
                    break;

                case (CardTerminalType.CONNECT2T):
                    Connect2TCardTerminalProvider.GetSingleton().CloseConnection(newComPort);
                    break;
            }
        }

        public GetCardTerminalProviderInfoResponse GetCardTerminalProviderInfo()
        {
            return _cardTerminalProvider.GetInfo().ConvertToGetCardTerminalProviderInfoResponse();
        }

        public GetCardTerminalStatusResponse GetCardTerminalStatus()
        {
            return _cardTerminalProvider.GetStatus().ConvertToGetCardTerminalStatusResponse();
        }

        public GetCardTerminalEventHistoryResponse GetCardTerminalEventHistory()
        {
            return _cardTerminalProvider.GetEventHistory().ConvertToGetCardTerminalEventHistoryResponse();
        }

        public ExecuteTransactionResponse ExecuteTransaction(string transactionId, int amount, DateTime createdAt, int transactionTypeAsInt, string hash, string currency = "")
        {
            // The int is cast directly to TransactionType, so callers must use that enum's numeric
            // values. An omitted currency reaches the provider as an empty string.
            return _cardTerminalProvider.ExecuteTransaction(transactionId, amount, createdAt, (CardTerminalTransaction.TransactionType)transactionTypeAsInt, hash, currency).ConvertToExecuteTransactionResponse();
        }

        public SetBankAuthorizationCodeResponse SetBankAuthorizationCode(string bankAuthorizationCode)
        {
            return new SetBankAuthorizationCodeResponse { IsSet = _cardTerminalProvider.SetBankAuthorizationCode(bankAuthorizationCode) };
        }


        public CloseConnectionResponse CloseConnection(bool newComPort)
        {
            return new CloseConnectionResponse { IsClosed = _cardTerminalProvider.CloseConnection(newComPort) };
        }

        public CancelTransactionResponse CancelTransaction()
        {
            return new CancelTransactionResponse { IsCancelled = _cardTerminalProvider.CancelTransaction() };
        }

        public UpdateSettingResponse UpdateProviderSetting(string settingsFilePath, string property, string value, string propertyValueSeparator)
        {
            var response = new UpdateSettingResponse();

            string resolvedSettingsFilePath;
            // If the path resolves outside the base directory, the response is returned untouched,
            // Success and IsSet keep their defaults, and nothing is written.
            if (!TryResolveSettingsFilePath(settingsFilePath, out resolvedSettingsFilePath))
            {
                return response;
            }

            SettingsHelper.UpdateSetting(resolvedSettingsFilePath, property, value, propertyValueSeparator);

            // Both flags are set only after UpdateSetting returns. If it throws, the exception
            // leaves this method and no response is returned.
            response.Success = 1;
            response.IsSet = 1;

            return response;
        }

        private static bool TryResolveSettingsFilePath(string settingsFilePath, out string resolvedPath)
        {
            var baseDirectory = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
            // The trailing separator makes the prefix test below match whole folder names, so with
            // base C:\App\ a sibling path such as C:\AppData\x.ini is rejected.
            if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDirectory += Path.DirectorySeparatorChar;
            }

            // GetFullPath collapses .. segments. With base C:\App\, config\a.ini becomes
            // C:\App\config\a.ini and is accepted, while ..\a.ini becomes C:\a.ini and is
            // rejected. A rooted settingsFilePath replaces the base in Combine and passes only if
            // it already points under it.
            resolvedPath = Path.GetFullPath(Path.Combine(baseDirectory, settingsFilePath));
            return resolvedPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase);
        }

        public GetCurrentSerialPortResponse GetCurrentSerialPort()
        {
            return new GetCurrentSerialPortResponse { Port = _cardTerminalProvider.GetCurrentSerialPort() };
        }

        public void PrintReceipt(string url)
        {
            _cardTerminalProvider.PrintReceipt(url);
        }

        public void SetPrintReceipt(bool printReceipt)
        {
            _cardTerminalProvider.SetPrintReceipt(printReceipt);
        }

        public void ResetTerminal()
        {
            _cardTerminalProvider.ResetTerminal();
        }
    }
}
