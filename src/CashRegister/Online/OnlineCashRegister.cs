/*
 * Runs one online session with a cash register over an IComm link. Setup starts the messenger and
 * its reader, subscribes to incoming messages, and sends a GetAp request whose reply supplies
 * ApNumber and Version. Incoming ping and communication messages are dispatched on the reader.
 * Queries are answered at once with data from the proxy, while receipt, cash, error and shift
 * events are acknowledged with Success and then passed to the proxy through InvokeAction. Stop
 * tears the session down, and Closed is wired to the link's OnClosed event.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Ixledex.CashRegisterComm;
using Ixledex.CashRegister.Messages;
using Ixledex.CashRegister.Interfaces;
using Message = Ixledex.CashRegister.Interfaces.Message;

namespace Ixledex.CashRegister.Online
{
	internal class OnlineCashRegister : IMessengerCallback, IOnlineProxyCallback
	{
		#region Private members
		private IComm comm;
		private readonly IOnlineProxy proxy;
		private IMessenger messenger;
		/// <summary>
		/// Used only by InvokeAction, both as its lock object and as the signal that a queued work
		/// item has started.
		/// </summary>
		private readonly ManualResetEvent messageOrderResetEvent;
		/// <summary>
		/// Set once Setup has finished or the session closes. A reader thread answering the
		/// register's own AP announcement waits on it.
		/// </summary>
		private readonly ManualResetEvent communicationStartedEvent;
		private readonly X509Certificate2 certificate;
		/// <summary>
		/// Becomes true on the first ping. It decides whether Stop also stops the proxy and whether
		/// a GetAp timeout is reported as a missing certificate.
		/// </summary>
		private bool firstPingArrived;
		/// <summary>
		/// Counter of the GetAp request sent by Setup. It is reused as the Counter of the
		/// acknowledgement sent when the register announces its AP number itself.
		/// </summary>
		private int getApMessageId;
		#endregion

		#region Properties

		/// <summary>
		/// Null when the messenger is not a Messenger instance or after Stop has cleared it.
		/// </summary>
		internal Messenger Messenger
		{
			get { return messenger as Messenger; }
		}

		internal string ApNumber
		{
			get;
			private set;
		}

		/// <summary>
		/// Compared with 5 in ValidatePlu, where older registers reject connected PLUs, quantities
		/// and prices.
		/// </summary>
		internal int Version
		{
			get;
			private set;
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Both events are created before Setup because Setup's failure paths call Closed, which
		/// sets communicationStartedEvent. Exceptions from Setup propagate out of the constructor.
		/// </summary>
		internal OnlineCashRegister(IOnlineProxy onlineProxy, IComm comm, ILogger logger, X509Certificate2 certificate)
		{
			this.comm = comm;
			this.certificate = certificate;
			this.proxy = onlineProxy;
			this.messageOrderResetEvent = new ManualResetEvent(false);
			this.communicationStartedEvent = new ManualResetEvent(false);
			Setup(logger);
		}

		#endregion

		#region Initialization

		private void Setup(ILogger logger)
		{
			// With messenger still null, this only unhooks Closed from comm, so the subscription
			// below is not added twice.
			Stop(true);
			this.comm.OnClosed += Closed;
			this.messenger = new Messenger(comm, logger, this);
			try
			{
				// Authentication failures are rethrown as they are. Any other start failure
				// becomes a ConnectionFailed OnlineException with an empty AP number, since none
				// is known yet.
				this.messenger.Start(certificate);
			}
			catch (AuthenticationException)
			{
				Closed();
				throw;
			}
			catch (Exception ex)
			{
				Closed();
				throw new OnlineException(OnlineExceptionType.ConnectionFailed, string.Empty, ex.Message);
			}
			this.messenger.StartReader();
			this.messenger.OnIncomingMessage += this.Messenger_OnIncomingMessage;

			try
			{
				string responseStr;
				try
				{
					// Blocks until the register answers the GetAp request. Its counter is kept for
					// the acknowledgement built in Messenger_OnIncomingMessage.
					responseStr = this.messenger.SendMessage(MessageTransformer.ToXml(CommunicationMessageFactory.GetAp()), out this.getApMessageId);
				}
				catch (TimeoutException)
				{
					// Read before Closed, because Stop sets comm to null. A timeout becomes
					// InvalidCredentialException only when the link is not a readable USB link, no
					// certificate was given and no ping has arrived; otherwise the
					// TimeoutException is rethrown.
					UsbClientComm usbComm = this.comm as UsbClientComm;
					Closed();
					if (usbComm == null || !usbComm.CanRead())
					{
						if (this.certificate == null && !this.firstPingArrived)
						{
							throw new InvalidCredentialException("License certificate missing!");
						}
					}
					throw;
				}
				Communication ackMessage = MessageTransformer.FromXml<Communication>(responseStr);
				// ApNumber may still be null here unless the register announced it in a
				// communication message first.
				if (ackMessage.DataType == CashRegisterMessageType.Error)
				{
					throw new OnlineException(OnlineExceptionType.CashRegisterError, this.ApNumber, ackMessage.GetData());
				}
				// Values from this reply replace any taken from the register's announcement.
				APNumber ap = ackMessage.GetDataMessage<APNumber>();
				this.ApNumber = ap.Ap;
				this.Version = ap.Version;
			}
			catch
			{
				// A failed setup releases the link and the reader before the error reaches the caller.
				Closed();
				throw;
			}
			finally
			{
				// Runs on success and failure alike, releasing a reader thread blocked in
				// Messenger_OnIncomingMessage.
				this.communicationStartedEvent.Set();
			}
		}
		#endregion

		#region Not interfaces

		private void Closed(object sender, EventArgs e)
		{
			Closed();
		}

		private void Closed()
		{
			// Stop joins the reader, so a reader waiting for the setup is released first.
			this.communicationStartedEvent.Set();
			Stop(true);
		}

		/// <summary>
		/// A second call returns early because messenger is already null. Errors from
		/// messenger.Stop are swallowed, and the finally block still removes the register from
		/// OnlineProxyHandler by ApNumber and link config. It then clears both references and stops
		/// the proxy only if a ping was seen.
		/// </summary>
		internal void Stop(bool sync = true)
		{
			if (this.comm != null)
			{
				this.comm.OnClosed -= Closed;
			}
			if (this.messenger == null)
				return;

			try
			{
				this.messenger.OnIncomingMessage -= Messenger_OnIncomingMessage;
				this.messenger.Stop(sync);
			}
			catch
			{
				// ignored
			}
			finally
			{
				if (this.comm != null)
				{
					OnlineProxyHandler.Instance.RemoveCashRegister(this.ApNumber, comm.Config);

				}
				this.messenger = null;
				this.comm = null;
				if (this.firstPingArrived)
					this.proxy.Stop();
			}
		}
		#endregion
		#region Event handlers

		private void Messenger_OnIncomingMessage(object sender, MessageEventArgs e)
		{
			// Messages that arrive after Stop are dropped.
			if (this.messenger == null)
				return;

			switch (MessageTransformer.GetElementName(e.Message))
			{
				case "communication":
					{
						Communication requestMessage = MessageTransformer.GetMessage<Communication>(e.Message);
						// When the register speaks first, ApNumber is taken from its request.
						// Version is the integer after the first two characters of
						// SoftwareVersion, so "xx12" gives 12, and int.Parse throws if the rest is
						// not a number. The acknowledgement text joins both values, for example
						// "A1/xx12".
						if (string.IsNullOrEmpty(this.ApNumber))
						{
							if (!string.IsNullOrEmpty(requestMessage.ApNumber))
							{
								this.ApNumber = requestMessage.ApNumber;
								this.Version = int.Parse(requestMessage.SoftwareVersion.Substring(2));
								Communication ackCommunication = CommunicationMessageFactory.Message(CashRegisterMessageType.AP, new APNumber { Text = string.Format("{0}/{1}", requestMessage.ApNumber, requestMessage.SoftwareVersion) });
								Message ackMessage = new Message
								{
									Counter = this.getApMessageId,
									Type = MessageType.Response,
									Text = MessageTransformer.ToXml(ackCommunication)
								};


								// The acknowledgement is posted from a pool thread, and this
								// reader thread then waits until Setup has finished before
								// handling the request below.
								ThreadPool.QueueUserWorkItem(a => this.messenger.PostMessage(ackMessage));

								this.communicationStartedEvent.WaitOne();
							}
						}

						switch (requestMessage.DataType)
						{
							case CashRegisterMessageType.AbortReceipt:
								AbortReceipt receipt;
								// TryGetDataMessage tolerates a missing body, so receipt can be
								// null; AbortReceipt handles that case.
								requestMessage.TryGetDataMessage(out receipt);
								AbortReceipt(receipt, e.Message);
								break;
							case CashRegisterMessageType.CashInOut:
								CashInOut(requestMessage.GetDataMessage<CashInOut>(), e.Message);
								break;
							case CashRegisterMessageType.ErrorOnScreen:
								ErrorOnScreen(requestMessage.GetDataMessage<ErrorOnScreen>(), e.Message);
								break;
							case CashRegisterMessageType.PriceModificationRequest:
								PriceModification(requestMessage.GetDataMessage<PriceModificationRequest>(), e.Message);
								break;
							case CashRegisterMessageType.GetReceiptFooter:
								GetReceiptFooter(e.Message);
								break;
							case CashRegisterMessageType.GetCard:
								// The raw Data string is passed on as the bar code.
								GetCardInfo(requestMessage.Data, e.Message);
								break;
							case CashRegisterMessageType.ShiftEvent:
								ShiftEvent(requestMessage.GetDataMessage<ShiftEvent>(), e.Message);
								break;
							case CashRegisterMessageType.GetCashPretense:
								GetCashPretense(requestMessage.GetDataMessage<CashIn>(), e.Message);
								break;
							case CashRegisterMessageType.PeriodClosed:
								SendOkResponse(e.Message);
								break;
							case CashRegisterMessageType.Search:
								Search(requestMessage.GetDataMessage<Search>(), e.Message);
								break;
							case CashRegisterMessageType.OpenReceipt:
								OpenReceipt(requestMessage.GetDataMessage<Receipt>(), e.Message);
								break;
							case CashRegisterMessageType.ReceiptItem:
								AddReceiptItem(requestMessage.GetDataMessage<ReceiptItem>(), e.Message);
								break;
							case CashRegisterMessageType.CloseReceipt:
								CloseReceipt(requestMessage.GetDataMessage<Receipt>(), e.Message);
								break;
							default:
								// Unknown data types are handed to the proxy's ThrowException, and
								// no response is sent.
								this.proxy.ThrowException(new Exception("Unknown messagetype"));
								break;
						}
					}
					break;
				case "ping":
					// Pong is sent only when the proxy accepts the ping, but firstPingArrived is
					// set either way.
					if (this.proxy.Ping(this.ApNumber))
						this.messenger.SendResponse(Messages.Tcu.SimpleMessages.Pong, e.Message.Counter);

					this.firstPingArrived = true;
					break;
				default:
					this.proxy.ThrowException(new Exception("NotImplemented message"));
					break;
			}
		}

		/// <summary>
		/// Checks a PLU before it goes to the register. On any rejection it sets the PLU to null
		/// before reporting an OnlineException through the proxy, so Search then replies with a
		/// message built from null. Customer PLUs return unchanged.
		/// </summary>
		private void ValidatePlu(ref Plu plu)
		{
			if (plu != null && plu.Type == PluType.Customer)
				return;

			if (plu != null && !string.IsNullOrEmpty(plu.VatCode) && plu.VatCode.Length == 1)
			{
				// A one-character VAT code is padded, e.g. "A" becomes "A00". Customer PLUs skip
				// this.
				plu.VatCode = string.Format("{0}00", plu.VatCode);
			}
			// For Version below 5, a connected PLU, a quantity other than 1 and any price items
			// are all rejected. The VAT padding above has already been applied.
			if (plu != null && this.Version < 5)
			{
				if (plu.Connected != null)
				{
					plu = null;
					this.proxy.ThrowException(new OnlineException(OnlineExceptionType.NotImplementedError, this.ApNumber, string.Format("ConnectedPlu isn't implemented in this cashregister {0}", this.ApNumber)));
					return;
				}
				if (plu.Quantity != 1)
				{
					plu = null;
					this.proxy.ThrowException(new OnlineException(OnlineExceptionType.NotImplementedError, this.ApNumber, string.Format("Quantity isn't implemented in this cashregister {0}", this.ApNumber)));
					return;
				}
				if (plu.PricesItemCount != 0)
				{
					plu = null;
					this.proxy.ThrowException(new OnlineException(OnlineExceptionType.NotImplementedError, this.ApNumber, string.Format("Prises aren't implemented in this cashregister {0}", this.ApNumber)));
					return;
				}
			}

			// A connected pair is rejected if either side is marked IsOneItem.
			if (plu != null && plu.Connected != null)
			{
				if (plu.IsOneItem || plu.Connected.IsOneItem)
				{
					plu = null;
					this.proxy.ThrowException(new OnlineException(OnlineExceptionType.InvalidPlu, this.ApNumber, "IsOneItem"));
					return;
				}
			}
			// Only one level of connection is allowed: a PLU whose connected PLU has its own
			// connected PLU is rejected.
			if (plu == null || plu.Connected == null || plu.Connected.Connected == null)
				return;
			plu = null;
			this.proxy.ThrowException(new OnlineException(OnlineExceptionType.InvalidPlu, this.ApNumber, "Connected plu has connected plu"));
		}
		private void Search(Search search, Message message)
		{
			switch (search.SearchType)
			{
				case SearchType.Plu:
					Plu plu = this.proxy.GetPlu(this.ApNumber, search);
					// The finally block sends the response even if the proxy's ThrowException call
					// inside ValidatePlu throws.
					try
					{
						this.ValidatePlu(ref plu);
					}
					finally
					{
						this.messenger.SendResponse(MessageTransformer.ToXml(OnlineProxyMessageHelper.GetPluMessage(plu), null), message.Counter);
					}
					break;
				case SearchType.TaxPayer:
				// Both tax payer search types use the same proxy lookup.
				case SearchType.TaxPayerBarCode:
					this.messenger.SendResponse(MessageTransformer.ToXml(OnlineProxyMessageHelper.GetTaxPayerMessage(this.proxy.GetTaxPayer(this.ApNumber, search)), null), message.Counter);
					break;
				default:
					this.proxy.ThrowException(new Exception("Unknown searchtype"));
					break;
			}
		}

		/// <summary>
		/// The reply carries the request's counter so the register can pair the two.
		/// </summary>
		private void SendOkResponse(Message message)
		{
			this.messenger.SendResponse(MessageTransformer.ToXml(CommunicationMessageFactory.Success(), null), message.Counter);
		}

		/// <summary>
		/// The lock lets one caller at a time queue work. Each caller waits until its work item has
		/// started, then resets the event for the next call. Proxy calls thus begin in the order
		/// messages arrived, and the reader does not wait for them to finish. Only their start is
		/// ordered, not their end.
		/// </summary>
		private void InvokeAction(MethodInvoker action)
		{
			lock (messageOrderResetEvent)
			{
				ThreadPool.QueueUserWorkItem(b =>
				{
					messageOrderResetEvent.Set();
					action();
				});
				this.messageOrderResetEvent.WaitOne();
				this.messageOrderResetEvent.Reset();
			}
		}

		/// <summary>
		/// Receipt, cash, error and shift events are acknowledged with Success before the proxy
		/// call is queued, so the reply does not depend on the proxy's result.
		/// </summary>
		private void OpenReceipt(Receipt receipt, Message message)
		{
			this.AddLastReceiptId(receipt.ReceiptId);
			this.SendOkResponse(message);
			this.InvokeAction(() => this.proxy.OpenReceipt(ApNumber, receipt));
		}

		private void AddReceiptItem(ReceiptItem receiptItem, Message message)
		{
			this.AddLastReceiptId(receiptItem.ReceiptId);
			this.SendOkResponse(message);
			this.InvokeAction(() => this.proxy.AddReceiptItem(ApNumber, receiptItem));
		}

		private void CloseReceipt(Receipt receipt, Message message)
		{
			this.ClearReceiptId(receipt.ReceiptId);
			this.SendOkResponse(message);
			this.InvokeAction(() => this.proxy.CloseReceipt(ApNumber, receipt));
		}

		private void AbortReceipt(AbortReceipt receipt, Message message)
		{
			this.ClearReceiptId(receipt == null ? null : receipt.ReceiptId);
			this.SendOkResponse(message);
			// Captured before the lambda, so a missing body passes null to the proxy.
			string receiptNumber = receipt == null ? null : receipt.ReceiptId;
			this.InvokeAction(() => this.proxy.AbortReceipt(this.ApNumber, receiptNumber));
		}

		private void CashInOut(CashInOut cashInOut, Message message)
		{
			this.SendOkResponse(message);
			this.InvokeAction(() => this.proxy.CashInOut(this.ApNumber, cashInOut));
		}

		private void ErrorOnScreen(ErrorOnScreen error, Message message)
		{
			this.SendOkResponse(message);
			this.InvokeAction(() => this.proxy.ErrorOnScreen(this.ApNumber, error));
		}

		private void PriceModification(PriceModificationRequest request, Message message)
		{
			// Queries like this one are answered on the reader thread with the proxy's result.
			this.messenger.SendResponse(MessageTransformer.ToXml(OnlineProxyMessageHelper.GetPriceModificationMessage(this.proxy.GetPriceModification(this.ApNumber, request)), null), message.Counter);
		}

		private void GetReceiptFooter(Message message)
		{
			this.messenger.SendResponse(MessageTransformer.ToXml(OnlineProxyMessageHelper.GetReceiptFooterMessage(this.proxy.GetReceiptFooter(this.ApNumber)), null), message.Counter);
		}

		private void GetCardInfo(string barCode, Message message)
		{
			bool hasInvalidValue;
			// The proxy's hasInvalidValue flag travels with the card info into the response.
			this.messenger.SendResponse(MessageTransformer.ToXml(OnlineProxyMessageHelper.GetCardInfoMessage(this.proxy.GetCardInfo(this.ApNumber, barCode, out hasInvalidValue), hasInvalidValue), null), message.Counter);
		}

		private void ShiftEvent(ShiftEvent shiftEvent, Message message)
		{
			this.SendOkResponse(message);
			this.InvokeAction(() => proxy.ShiftEvent(this.ApNumber, shiftEvent));
		}

		private void GetCashPretense(CashIn cashIn, Message message)
		{
			this.messenger.SendResponse(MessageTransformer.ToXml(OnlineProxyMessageHelper.GetCashPretenseMessage(this.proxy.GetCashPretense(this.ApNumber, cashIn.IsCashIn)), null), message.Counter);
		}

		#endregion

		#region Interface methods

		/// <summary>
		/// Sends a state request and waits for the reply. An Error reply is reported through the
		/// proxy, and None is returned if ThrowException returns.
		/// </summary>
		internal CashRegisterState GetCashregisterState()
		{
			Communication response = MessageTransformer.FromXml<Communication>(this.messenger.SendMessage(MessageTransformer.ToXml(CommunicationMessageFactory.GetCashRegisterState(), null)));
			if (response.DataType == CashRegisterMessageType.Error)
			{
				proxy.ThrowException(new OnlineException(OnlineExceptionType.CashRegisterError, this.ApNumber, response.GetData()));
				return CashRegisterState.None;
			}
			return response.GetDataMessage<State>().Status;
		}

		/// <summary>
		/// Errors raised inside the messenger go to the proxy the same way as this class's own
		/// errors.
		/// </summary>
		void IMessengerCallback.ThrowException(Exception e)
		{
			this.proxy.ThrowException(e);
		}

		private T GetEntity<T>(string request)
		{
			// Unlike GetCashregisterState, an Error reply here is thrown to the caller. Otherwise
			// the Data payload is deserialized as T, with T passed as the known type.
			Communication communication = MessageTransformer.FromXml<Communication>(messenger.SendMessage(request));
			if (communication.DataType == CashRegisterMessageType.Error)
			{
				throw new OnlineException(OnlineExceptionType.CashRegisterError, communication.GetData());
			}
			return MessageTransformer.FromXml<T>(communication.GetData(), new Type[] { typeof(T) });
		}

		Receipt IOnlineProxyCallback.GetReceipt(string receiptId)
		{
			// The ReceiptId XML is nested as the data of a GetReceipt communication message.
			return GetEntity<Receipt>(MessageTransformer.ToXml(
				CommunicationMessageFactory.Message(CashRegisterMessageType.GetReceipt, MessageTransformer.ToXml(new ReceiptId { ReceiptNumber = receiptId }))));
		}

		Messages.Tcu.Status IOnlineProxyCallback.GetStatus()
		{
			// The reply is parsed straight into Status rather than unwrapped from a Communication.
			return MessageTransformer.FromXml<Messages.Tcu.Status>(this.messenger.SendMessage(Messages.Tcu.SimpleMessages.AeeStatus));
		}

		private void AddLastReceiptId(string receiptId)
		{
		}

		private void ClearReceiptId(string receiptId)
		{
		}

		#endregion
	}
}
