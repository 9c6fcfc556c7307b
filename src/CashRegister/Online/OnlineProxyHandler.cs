using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Ixledex.CashRegister.Interfaces;
using Ixledex.CashRegister.Messages;

namespace Ixledex.CashRegister.Online
{
    /// <summary>
    /// Process-wide singleton that connects registers in online mode and keeps them by the config
    /// of their link.
    /// </summary>
    public class OnlineProxyHandler
    {
        private static readonly object syncRoot = new object();
        private static volatile OnlineProxyHandler instance;
        private readonly Dictionary<ICommConfig, OnlineCashRegister> cashRegisters = new Dictionary<ICommConfig, OnlineCashRegister>();

        public static OnlineProxyHandler Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new OnlineProxyHandler();
                    }
                }
                return instance;
            }
        }

        private OnlineProxyHandler()
        {
        }

        /// <summary>
        /// Opens the link, learns the register's AP number and answers its requests through
        /// proxy until the link drops or StopCashRegister is called. A register already kept for
        /// the same config is stopped first.
        /// </summary>
        public IOnlineProxyCallback AddCashRegister(IOnlineProxy proxy, IComm comm, ILogger logger, X509Certificate2 certificate)
        {
            StopCashRegister(comm.Config);
            var cashRegister = new OnlineCashRegister(proxy, comm, logger, certificate);
            lock (cashRegisters)
                cashRegisters[comm.Config] = cashRegister;
            return cashRegister;
        }

        /// <summary>
        /// Asks the register kept for config for its state; throws OnlineException when none is.
        /// </summary>
        public CashRegisterState GetCashregisterState(ICommConfig config)
        {
            var cashRegister = Find(config);
            if (cashRegister == null)
                throw new OnlineException(OnlineExceptionType.ConnectionFailed, "No cash register is connected on this link");
            return cashRegister.GetCashregisterState();
        }

        public void StopCashRegister(ICommConfig config)
        {
            var cashRegister = Find(config);
            if (cashRegister != null)
                cashRegister.Stop();
        }

        /// <summary>
        /// Called by a register when it stops; a newer register on the same config stays.
        /// </summary>
        public void RemoveCashRegister(string apNumber, ICommConfig config)
        {
            lock (cashRegisters)
            {
                OnlineCashRegister cashRegister;
                if (cashRegisters.TryGetValue(config, out cashRegister) && cashRegister.ApNumber == apNumber)
                    cashRegisters.Remove(config);
            }
        }

        private OnlineCashRegister Find(ICommConfig config)
        {
            lock (cashRegisters)
            {
                OnlineCashRegister cashRegister;
                cashRegisters.TryGetValue(config, out cashRegister);
                return cashRegister;
            }
        }
    }
}
