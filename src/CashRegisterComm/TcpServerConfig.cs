/*
 * TCP server settings holding only a port number, 4567 by default. Two configs are equal exactly
 * when their ports match.
 */
using Ixledex.CashRegister.Interfaces;

namespace Ixledex.CashRegisterComm
{
	public class TcpServerConfig : ICommConfig
	{
		public int Port { get; set; }

		public TcpServerConfig()
		{
			Port = 4567;
		}

	    public override bool Equals(object obj)
	    {
            TcpServerConfig o = obj as TcpServerConfig;

            if (o != null)
            {
                return Port.Equals(o.Port);
            }

            return false;
	    }

        public override int GetHashCode()
        {
            return Port.GetHashCode();
        }
	}
}
