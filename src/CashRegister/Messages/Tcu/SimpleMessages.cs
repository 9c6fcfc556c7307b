namespace Ixledex.CashRegister.Messages.Tcu
{
    /// <summary>
    /// Standard xml üzenetek
    /// </summary>
    public class SimpleMessages
    {
        /// <summary>
        /// Pong-válasz kérés
        /// </summary>
        public const string Ping = "<ping/>";

        /// <summary>
        /// Pong
        /// </summary>
        public const string Pong = "<pong/>";

        /// <summary>
        /// CPU alapjelzlés
        /// </summary>
        public const string Reset = "<reset/>";

        /// <summary>
        /// Szalag lépés indítás
        /// </summary>
        public const string FeedPaper = "<feedPaper/>";

        /// <summary>
        /// Elküldeni árjelttel együtt az öszes szükséges adat (QR kód generáláshoz)
        /// </summary>
        public const string Transmit = "<transmit/>";

        /// <summary>
        /// Logfájl kiírása
        /// </summary>
        public const string WriteLogs = "<writeLogs/>";

        /// <summary>
        /// Gyári teszt aktiválása - belépés gyártói módba
        /// </summary>
        public const string FactoryTest = "<factoryTest/>";

        /// <summary>
        /// Gyártó adatok kérése
        /// </summary>
        public const string FirmwareInfo = "<firmwareInfo/>";

        /// <summary>
        /// VAT kulcsok neve
        /// </summary>
        public const string VatTypesName = "vatTypes";

        /// <summary>
        /// Áfakulcsok lekérése 
        /// </summary>
        public const string VatTypes = "<vatTypes/>";

        /// <summary>
        /// Ütemezett VAT kulcsok neve
        /// </summary>
        public const string ScheduledVatTypesName = "scheduledVatTypes";

        /// <summary>
        /// Ütemezett áfa kulcsok lekérése
        /// </summary>
        public const string ScheduledVatTypes = "<scheduledVatTypes/>";

        /// <summary>
        /// Pénznem információ neve
        /// </summary>
        public const string CurrencyName = "currency";

        /// <summary>
        /// Pénznem információ lekérése
        /// </summary>
        public const string Currency = "<currency/>";

        /// <summary>
        /// Dátum lekérés
        /// </summary>
        public const string GetDateTime = "<dateTime/>";

        /// <summary>
        /// Státusz lekérés
        /// </summary>
        public const string AeeStatus = "<status/>";

        /// <summary>
        /// Blokkolás feloldása
        /// </summary>
        public const string UnBlock = "<unblock/>";

        /// <summary>
        /// Kijelzés visszaállítása
        /// </summary>
        public const string ShowTime = "<showTime/>";

        /// <summary>
        /// Kijelző visszaállítása
        /// </summary>
        public const string ClearScreen = "<display/>";

        /// <summary>
        /// Zárás végrehajtása
        /// </summary>
        public const string DailyClose = "<close/>";

        /// <summary>
        /// Learning mode bekapcsolása
        /// </summary>
        public const string EnableLearningMode = "<enableLearningMode/>";

        /// <summary>
        /// Learning mode kikapcsolása
        /// </summary>
        public const string DisableLearningMode = "<disableLearningMode/>";

        /// <summary>
        /// Ok üzenet
        /// </summary>
        public const string Ok = "<ok/>";

        /// <summary>
        /// Error üzenet
        /// </summary>
        public const string Error = "<error>";

        /// <summary>
        /// Pénzfiók nyítás parancs
        /// </summary>
        public const string OpenCashier = "<openCashier/>";

        /// <summary>
        /// Számláló kiíratás indítás
        /// </summary>
        public const string PrintCounter = "<printReport/>";

        /// <summary>
        /// Számláló lekérdezése
        /// </summary>
        public const string GetCounter = "<report/>";

        /// <summary>
        /// Blokk formátum átváltása az előkészület formátumra a paraméterben megadott ideig
        /// </summary>
        public const string SwitchReceiptFormatToPreparationPeriod = "<switchReceiptFormatToPreparationPeriod/>";

        /// <summary>
        /// Pénznem váltása EURO-ra
        /// </summary>
        public const string SwitchToEuro = "<switchToEuro/>";

        /// <summary>
        /// Tranzakció megszakítása.
        /// </summary>
        public const string AbortReceipt = "<abort/>";

        /// <summary>
        /// Részosszeg kiíratás indítása.
        /// </summary>
        public const string PrintSubTotal = "<printSubTotal/>";

        /// <summary>
        /// The constants ending in Name are bare element names, used for matching. The other
        /// constants are complete elements sent as they are. These are const, so their values are
        /// compiled into any assembly that uses them; changing one means rebuilding those
        /// assemblies too.
        /// </summary>
        public const string NavBlockedName = "navBlocked";

        /// <summary>
        /// Blokkolás NAV modul funkcioval
        /// </summary>
        public const string NavBlocked = "<navBlocked/>";

        /// <summary>
        /// This is the bare name; NavUnblocked below is the full element.
        /// </summary>
        public const string NavUnblockedName = "navUnblocked";

        /// <summary>
        /// Feloldás NAV modul funkcioval
        /// </summary>
        public const string NavUnblocked = "<navUnblocked/>";

        /// <summary>
        /// These element names have no matching command constant in this class.
        /// </summary>
        public const string BlockedName = "blocked";

        public const string PrintedName = "printed";
    }
}
