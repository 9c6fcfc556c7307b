/*
 * Tests XML serialization through MessageTransformer. Every public message class must serialize
 * and read back, and zipped payloads must survive inside a Communication. Bad payloads must make
 * TryGetDataMessage return false, and lists and wrappers must pick the subclass named by the
 * element. Same is the shared check: it parses a fixed XML string, writes it again without
 * whitespace between tags, and requires the exact text back, which pins element names and order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ixledex.CashRegister.Interfaces;
using Ixledex.CashRegister.Messages;
using Ixledex.CashRegister.Messages.Tcu;
using Ixledex.CashRegister.Messages.Types;
using Xunit;
using Receipt = Ixledex.CashRegister.Messages.Receipt;

namespace Ixledex.CashRegister.Tests
{
    public class MessageTransformerTests
    {
        /// <summary>
        /// Reads xml as T, checks that writing it back gives the same elements in the same order.
        /// </summary>
        internal static T Same<T>(string xml)
        {
            var message = MessageTransformer.FromXml<T>(xml);
            // ToXml's output may hold whitespace between elements, so it is removed before the
            // comparison with the compact expected string.
            Assert.Equal(xml, Regex.Replace(MessageTransformer.ToXml(message), @">\s+<", "><"));
            return message;
        }

        [Fact]
        public void EveryMessageClassGetsASerializerAndReadsBack()
        {
            // Collects every public, concrete, non-generic class with a parameterless constructor
            // in the two message namespaces. Three closed generic types are added because open
            // generic definitions cannot be instantiated.
            var types = typeof(Communication).Assembly.GetTypes()
                .Where(t => t.IsPublic && t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition
                    && (t.Namespace == "Ixledex.CashRegister.Messages" || t.Namespace == "Ixledex.CashRegister.Messages.Tcu")
                    && t.GetConstructor(Type.EmptyTypes) != null)
                .Concat(new[] { typeof(Printed<TradeReport>), typeof(Message<TradeReport>), typeof(Content<TradeReport>) })
                .ToList();
            // The lower bound of 80 catches a reflection query that finds too few types.
            Assert.True(types.Count > 80);
            var failures = new List<string>();
            foreach (var type in types)
            {
                try
                {
                    // Each default instance goes through ToXml and the non-generic FromXml;
                    // failures are collected by base exception message so one run lists every
                    // failing type.
                    Assert.IsType(type, MessageTransformer.FromXml(MessageTransformer.ToXml(Activator.CreateInstance(type)), type));
                }
                catch (Exception e)
                {
                    failures.Add(type.FullName + ": " + e.GetBaseException().Message);
                }
            }
            Assert.True(failures.Count == 0, string.Join("\n", failures));
            // Classes whose whole content is element text are checked for values here, since the
            // default-instance pass compares only types.
            Assert.Equal(CashRegisterState.ReceiptOpen, Same<State>("<state>ReceiptOpen</state>").Status);
            Assert.True(Same<CashIn>("<cashIn>true</cashIn>").IsCashIn);
            Assert.Equal(1.5m, Same<EuroRate>("<euroRate>1.5</euroRate>").Rate);
        }

        [Fact]
        public void ZippedReceiptTravelsInACommunication()
        {
            // The item name has non-ASCII letters to check that text survives compression and
            // decompression unchanged.
            var receipt = new Receipt { ApNumber = "A1", TotalCost = 12.5m, Date = new DateTime(2024, 3, 5, 14, 7, 9),
                Items = new List<ReceiptItem> { new ReceiptItem { Name = "Kenyér ő", Quantity = 1.5m, Currency = Currency.EUR } } };
            // Passing true zips the XML, so Data holds compressed text with no tags at all.
            var sent = CommunicationMessageFactory.Message(CashRegisterMessageType.Receipt, receipt, true);
            Assert.DoesNotContain("<", sent.Data);

            // Only the envelope goes through XML here; IsZipped travels with it, and GetData
            // decompresses the receipt XML.
            var got = MessageTransformer.FromXml<Communication>(MessageTransformer.ToXml(sent));
            Assert.True(got.IsZipped);
            Assert.Equal(CashRegisterMessageType.Receipt, got.DataType);
            Assert.StartsWith("<receipt>", got.GetData());
            var back = got.GetDataMessage<Receipt>();
            Assert.Equal(12.5m, back.TotalCost);
            Assert.Equal(receipt.Date, back.Date);
            Assert.Equal("Kenyér ő", back.Items.Single().Name);
            Assert.Equal(Currency.EUR, back.Items[0].Currency);

            // Quantity 1 is Plu's DefaultValue: not written, and set again by the constructor on reading.
            var plu = CommunicationMessageFactory.Message(CashRegisterMessageType.Plu,
                new Plu { Quantity = 1m, Prices = new List<XmlDecimal> { 2.5m } }).GetDataMessage<Plu>();
            Assert.Equal(1m, plu.Quantity);
            // The price was given as a plain decimal in a list of XmlDecimal, so XmlDecimal
            // converts from decimal, and ToDecimal reads it back.
            Assert.Equal(2.5m, plu.Prices.Single().ToDecimal());
        }

        [Fact]
        public void TryGetDataMessageGivesFalseOnBadData()
        {
            Receipt receipt;
            // False cases: a zipped flag on plain XML, an element that is not a receipt, and
            // zipped XML that is not well formed; the first also shows the out value is null on
            // failure.
            Assert.False(new Communication { IsZipped = true, Data = "<receipt/>" }.TryGetDataMessage(out receipt));
            Assert.Null(receipt);
            Assert.False(new Communication { Data = "<info>x</info>" }.TryGetDataMessage(out receipt));
            Assert.False(CommunicationMessageFactory.Message(CashRegisterMessageType.Receipt, "<receipt>", true).TryGetDataMessage(out receipt));
            // Zipped, well-formed XML of the right element gives true and a receipt.
            Assert.True(CommunicationMessageFactory.Message(CashRegisterMessageType.Receipt, "<receipt/>", true).TryGetDataMessage(out receipt));
            Assert.NotNull(receipt);
        }

        [Fact]
        public void ZipMessageKeepsTypeAndCompressesBody()
        {
            var zip = new ZipMessage();
            // CompressMessage keeps the message type as plain text and stores the body compressed.
            zip.CompressMessage("receipt", "<receipt><apNumber>Ő1</apNumber></receipt>");
            var back = MessageTransformer.FromXml<ZipMessage>(MessageTransformer.ToXml(zip));
            Assert.Equal("receipt", back.MessageType);
            // Zip differs from the decompressed text, so the body really was compressed; back
            // shows it survives a trip through XML.
            Assert.NotEqual(zip.GetDecompressedMessage(), zip.Zip);
            Assert.Equal("<receipt><apNumber>Ő1</apNumber></receipt>", back.GetDecompressedMessage());
        }

        [Fact]
        public void ToResponseReadsOnlyInfoAndError()
        {
            // The Info data is zipped, so ToResponse decompresses before reading the text.
            var info = CommunicationMessageFactory.Message(CashRegisterMessageType.Info, new Info { Text = "nyomtat" }, true).ToResponse();
            Assert.Equal(ResponseType.Info, info.ResponseType);
            Assert.Equal("nyomtat", info.Message);
            var error = CommunicationMessageFactory.Error("papír").ToResponse();
            Assert.Equal(ResponseType.Error, error.ResponseType);
            Assert.Equal("papír", error.Message);
            // ToResponse does not read data for Success, so even unreadable zipped data gives
            // Success with a null Message.
            var success = new Communication { DataType = CashRegisterMessageType.Success, Data = "not xml", IsZipped = true }.ToResponse();
            Assert.Equal(ResponseType.Success, success.ResponseType);
            Assert.Null(success.Message);
        }

        [Fact]
        public void ReceiptWrappersPickSubclassByElementName()
        {
            // NYN and ESN elements inside receipt pick Tcu.Receipt and SimplifiedInvoice; the same
            // choice holds in a list, a single response and both wrappers.
            var list = Same<ReceiptsResponse>("<receipts><receipt><NYN /></receipt><receipt><ESN /></receipt></receipts>");
            Assert.IsType<Messages.Tcu.Receipt>(list.Receipts[0].Receipt);
            Assert.IsType<SimplifiedInvoice>(list.Receipts[1].Receipt);
            Assert.IsType<SimplifiedInvoice>(Same<OneReceiptResponse>("<receipt><ESN /></receipt>").Receipt);
            Assert.IsType<Messages.Tcu.Receipt>(Same<ReceiptWrapper>("<ReceiptWrapper><NYN /></ReceiptWrapper>").Content);
            Assert.IsType<SimplifiedInvoice>(Same<StornoReceipt>("<Z09><ESN /></Z09>").Content);
        }

        [Fact]
        public void ClearedPaymentRateAndSumAreNotWritten()
        {
            // Rate and Sum are nullable; once set to null they are left out of the XML and read
            // back as null.
            var payment = new PaymentMethod { Title = "EUR", Rate = 390.5m, Sum = 10m };
            Assert.Equal(390.5m, MessageTransformer.FromXml<PaymentMethod>(MessageTransformer.ToXml(payment)).Rate);
            payment.Rate = null;
            payment.Sum = null;
            var back = MessageTransformer.FromXml<PaymentMethod>(MessageTransformer.ToXml(payment));
            Assert.Null(back.Rate);
            Assert.Null(back.Sum);
        }

        [Fact]
        public void FormatterListsKeepNamesAndOrder()
        {
            // Mixed formatter elements in one footer must keep their document order and become
            // objects of the matching classes, with empty elements such as bold becoming marker
            // objects.
            var footer = Same<FooterFormatter>("<Z01><footer><line>a b</line><align>Center</align><bold /><line>c</line>"
                + "<lineLeftRight /><doubleHeight /><barcode /></footer><alwaysShowQuantity>true</alwaysShowQuantity></Z01>");
            var formatters = footer.FooterDescriptor.Formatters;
            Assert.Equal(new[] { typeof(Line), typeof(Align), typeof(Bold), typeof(Line), typeof(LineLeftRight), typeof(DoubleHeight), typeof(Barcode) },
                formatters.Select(f => f.GetType()));
            Assert.Equal("a b", ((Line)formatters[0]).Text);
            Assert.Equal(AlignMode.Center, ((Align)formatters[1]).AlignMode);
            // A missing alwaysShowQuantity element reads back as null, and Same shows that none is
            // written.
            Assert.Null(Same<FooterFormatter>("<Z01><footer><align>Right</align></footer></Z01>").AlwaysShowQuantity);

            // Header formatters follow the same rule inside a different container element.
            var header = Same<Header>("<Header><bold /><line>x</line><align>Left</align></Header>").HeaderFormatters;
            Assert.Equal(new[] { typeof(Bold), typeof(Line), typeof(Align) }, header.Select(f => f.GetType()));
        }
    }
}
