namespace OBVIBEX.Resx {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class AppResources_pl {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources_pl() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("OBVIBEX.Resx.AppResources.pl", typeof(AppResources_pl).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Akceptuj.
        /// </summary>
        public static string accept {
            get {
                return ResourceManager.GetString("accept", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nazwa konta.
        /// </summary>
        public static string accountName {
            get {
                return ResourceManager.GetString("accountName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wersja {0}.
        /// </summary>
        public static string appVersion {
            get {
                return ResourceManager.GetString("appVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Konfiguracja.
        /// </summary>
        public static string configuration {
            get {
                return ResourceManager.GetString("configuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Odrzuć.
        /// </summary>
        public static string decline {
            get {
                return ResourceManager.GetString("decline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kod działania:.
        /// </summary>
        public static string devGateActionCode {
            get {
                return ResourceManager.GetString("devGateActionCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zastosuj.
        /// </summary>
        public static string apply {
            get {
                return ResourceManager.GetString("apply", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aby wyświetlić ustawienia programistyczne albo przywrócić domyślne wartości ustawień, wpisz przydzielony kod działania w wymaganym polu i naciśnij przycisk kontynuuj.
        ///        Aby uzyskać dostęp do ustawień programistycznych, skontaktuj się z działem wsparcia technicznego..
        /// </summary>
        public static string devGateHint {
            get {
                return ResourceManager.GetString("devGateHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Przywróć domyślne wartości ustawień.
        /// </summary>
        public static string restoreDefaultValues {
            get {
                return ResourceManager.GetString("restoreDefaultValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Brama programistyczna.
        /// </summary>
        public static string developerGate {
            get {
                return ResourceManager.GetString("developerGate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sprawdzenie zgodności urządzenia.
        /// </summary>
        public static string deviceCompatibility {
            get {
                return ResourceManager.GetString("deviceCompatibility", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nazwa urządzenia.
        /// </summary>
        public static string deviceName {
            get {
                return ResourceManager.GetString("deviceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Odblokuj wymuszoną aktualizację oprogramowania sprzętowego.
        /// </summary>
        public static string devSettingsAntennaFirmwareUpdate {
            get {
                return ResourceManager.GetString("devSettingsAntennaFirmwareUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Włącz rejestrowanie Catalyst.
        /// </summary>
        public static string devSettingsCatalystLogging {
            get {
                return ResourceManager.GetString("devSettingsCatalystLogging", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Odblokuj sprawdzanie sprzętu.
        /// </summary>
        public static string devSettingsIgnoreHWSpec {
            get {
                return ResourceManager.GetString("devSettingsIgnoreHWSpec", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Włącz rejestrowanie P32.
        /// </summary>
        public static string devSettingsP32Logging {
            get {
                return ResourceManager.GetString("devSettingsP32Logging", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Odblokuj rejestrowanie danych niefiltrowanych.
        /// </summary>
        public static string devSettingsRawLogging {
            get {
                return ResourceManager.GetString("devSettingsRawLogging", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Odblokuj rejestrowanie RTK i RTX.
        /// </summary>
        public static string devSettingsRTKRTXLogging {
            get {
                return ResourceManager.GetString("devSettingsRTKRTXLogging", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Włącz rejestrowanie T04.
        /// </summary>
        public static string devSettingsT04Logging {
            get {
                return ResourceManager.GetString("devSettingsT04Logging", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ustawienia programistyczne.
        /// </summary>
        public static string devSettingsTitle {
            get {
                return ResourceManager.GetString("devSettingsTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Włącz rejestrowanie SDK TPK.
        /// </summary>
        public static string devSettingsTPSDKLogging {
            get {
                return ResourceManager.GetString("devSettingsTPSDKLogging", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Typ serwera.
        /// </summary>
        public static string devSettingsServerType {
            get {
                return ResourceManager.GetString("devSettingsServerType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Jednostka odległości.
        /// </summary>
        public static string distanceUnit {
            get {
                return ResourceManager.GetString("distanceUnit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Status korekty.
        /// </summary>
        public static string gnssCorrectionStatus {
            get {
                return ResourceManager.GetString("gnssCorrectionStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Układ odniesienia źródła.
        /// </summary>
        public static string gnssSourceReferenceFrame {
            get {
                return ResourceManager.GetString("gnssSourceReferenceFrame", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dokładność pozioma.
        /// </summary>
        public static string horizontalPrecision {
            get {
                return ResourceManager.GetString("horizontalPrecision", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nazwa punktu montażu.
        /// </summary>
        public static string mountPointName {
            get {
                return ResourceManager.GetString("mountPointName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Azymut.
        /// </summary>
        public static string satelliteAzimuth {
            get {
                return ResourceManager.GetString("satelliteAzimuth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Liczba.
        /// </summary>
        public static string satelliteCount {
            get {
                return ResourceManager.GetString("satelliteCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kąt.
        /// </summary>
        public static string satelliteElevation {
            get {
                return ResourceManager.GetString("satelliteElevation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Flagi.
        /// </summary>
        public static string satelliteFlags {
            get {
                return ResourceManager.GetString("satelliteFlags", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PRN.
        /// </summary>
        public static string satellitePRN {
            get {
                return ResourceManager.GetString("satellitePRN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to L1 S/N.
        /// </summary>
        public static string satelliteSNR {
            get {
                return ResourceManager.GetString("satelliteSNR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Status.
        /// </summary>
        public static string satelliteStatus {
            get {
                return ResourceManager.GetString("satelliteStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Podsumowanie.
        /// </summary>
        public static string satelliteSummary {
            get {
                return ResourceManager.GetString("satelliteSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Konto.
        /// </summary>
        public static string serverAccount {
            get {
                return ResourceManager.GetString("serverAccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nazwa.
        /// </summary>
        public static string serverAccountName {
            get {
                return ResourceManager.GetString("serverAccountName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hasło.
        /// </summary>
        public static string serverAccountPassword {
            get {
                return ResourceManager.GetString("serverAccountPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parametry.
        /// </summary>
        public static string serverParameters {
            get {
                return ResourceManager.GetString("serverParameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adres URL.
        /// </summary>
        public static string serverURL {
            get {
                return ResourceManager.GetString("serverURL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ustawienia ram odniesienia.
        /// </summary>
        public static string outputReferenceFrameSettings {
            get {
                return ResourceManager.GetString("outputReferenceFrameSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ustaw udostępnianie GNSS.
        /// </summary>
        public static string setupShareGNSS {
            get {
                return ResourceManager.GetString("setupShareGNSS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ustaw, czy Brimeto Catalyst udostępni dane GNSS przez Bluetooth.
        /// </summary>
        public static string shareGNSSExplanation {
            get {
                return ResourceManager.GetString("shareGNSSExplanation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Udostępnij dane GNSS.
        /// </summary>
        public static string shareGNSS {
            get {
                return ResourceManager.GetString("shareGNSS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wersja oprogramowania sprzętowego.
        /// </summary>
        public static string da1FirmwareVersion {
            get {
                return ResourceManager.GetString("da1FirmwareVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Abonowanie .
        /// </summary>
        public static string subscription {
            get {
                return ResourceManager.GetString("subscription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Abonament.
        /// </summary>
        public static string subscriptionSelector {
            get {
                return ResourceManager.GetString("subscriptionSelector", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Brak subskrypcji.
        /// </summary>
        public static string NoOverrideSubscription {
            get {
                return ResourceManager.GetString("NoOverrideSubscription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Subskrypcje.
        /// </summary>
        public static string subscriptions {
            get {
                return ResourceManager.GetString("subscriptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Użyj korekcji za pośrednictwem Correction Hub.
        /// </summary>
        public static string useCorrectionHub {
            get {
                return ResourceManager.GetString("useCorrectionHub", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zezwolenie na aktualizację oprogramowania sprzętowego.
        /// </summary>
        public static string allowFwUpdate {
            get {
                return ResourceManager.GetString("allowFwUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rejestrowanie Catalyst włączone.
        /// </summary>
        public static string catalystLoggingActivated {
            get {
                return ResourceManager.GetString("catalystLoggingActivated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Włącz na stałe rejestrowanie problemów ogólnych.
        /// </summary>
        public static string generalProblemLoggingEnabled {
            get {
                return ResourceManager.GetString("generalProblemLoggingEnabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ignorowanie sprzętu za pomocą wady.
        /// </summary>
        public static string ignoreHWActivated {
            get {
                return ResourceManager.GetString("ignoreHWActivated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kod nie jest prawidłowy.
        /// </summary>
        public static string invalidDevActionCode {
            get {
                return ResourceManager.GetString("invalidDevActionCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Brak uprawnień.
        /// </summary>
        public static string missingPermissions {
            get {
                return ResourceManager.GetString("missingPermissions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rejestrowanie P32 włączone.
        /// </summary>
        public static string p32LoggingActivated {
            get {
                return ResourceManager.GetString("p32LoggingActivated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rejestrowanie dostępu do danych niefiltrowanych włączone.
        /// </summary>
        public static string rawLoggingActivated {
            get {
                return ResourceManager.GetString("rawLoggingActivated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rejestrowanie RTK i RTX włączone.
        /// </summary>
        public static string rtkRtxLoggingActivated {
            get {
                return ResourceManager.GetString("rtkRtxLoggingActivated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rejestrowanie T04 włączone.
        /// </summary>
        public static string t04LoggingActivated {
            get {
                return ResourceManager.GetString("t04LoggingActivated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rejestrowanie TPSDK włączone.
        /// </summary>
        public static string tpsdkLoggingActivated {
            get {
                return ResourceManager.GetString("tpsdkLoggingActivated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Brama deweloperów wyłączona.
        /// </summary>
        public static string wrongDevCodeDisabled {
            get {
                return ResourceManager.GetString("wrongDevCodeDisabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aby połączyć się z Internetem, włącz usługę lokalizacji i zezwól na transmisję danych w aplikacji wewnętrznej lub w obszarze roamingu.
        /// </summary>
        public static string missingNetworkConnectivity {
            get {
                return ResourceManager.GetString("missingNetworkConnectivity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Logowanie jest niedostępne.
        /// </summary>
        public static string loginNotAvailable {
            get {
                return ResourceManager.GetString("loginNotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Brak połączenia z Internetem.
        /// </summary>
        public static string noInternetConnection {
            get {
                return ResourceManager.GetString("noInternetConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nie udało się połączyć z klientem RTK. Sprawdź, czy punkt montażu wymaga szyfrowanego połączenia.
        /// </summary>
        public static string cannotConnectRTK {
            get {
                return ResourceManager.GetString("cannotConnectRTK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rejestrowanie.
        /// </summary>
        public static string signingOut {
            get {
                return ResourceManager.GetString("signingOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to O nas.
        /// </summary>
        public static string about {
            get {
                return ResourceManager.GetString("about", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dobre.
        /// </summary>
        public static string good {
            get {
                return ResourceManager.GetString("good", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Odbieranie danych.
        /// </summary>
        public static string waiting {
            get {
                return ResourceManager.GetString("waiting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Problem z połączeniem.
        /// </summary>
        public static string connectionProblem {
            get {
                return ResourceManager.GetString("connectionProblem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sprawdź połączenie antena Catalyst jest podłączona do urządzenia mobilnego przez przewód USB.
        /// </summary>
        public static string pleaseCheckUsb {
            get {
                return ResourceManager.GetString("pleaseCheckUsb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Łączenie.
        /// </summary>
        public static string connectingToAntenna {
            get {
                return ResourceManager.GetString("connectingToAntenna", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Oczekiwanie na dane lokalizacji.
        /// </summary>
        public static string waitingForGpsTitle {
            get {
                return ResourceManager.GetString("waitingForGpsTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nawiązywanie połączenia z antena Catalyst.
        /// </summary>
        public static string connecting {
            get {
                return ResourceManager.GetString("connecting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ustawienia jednostki.
        /// </summary>
        public static string unitSettings {
            get {
                return ResourceManager.GetString("unitSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aby Catalyst mógł udostępniać dane lokalizacji, skonfiguruj Androida tak, aby aktywować funkcję Lokalizacje zaślepki w ustawieniach opcji programowania.
        /// </summary>
        public static string mockLocationsMessage {
            get {
                return ResourceManager.GetString("mockLocationsMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Udostępnianie położenia.
        /// </summary>
        public static string sharingPositions {
            get {
                return ResourceManager.GetString("sharingPositions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zostało {0} dni licencji.
        /// </summary>
        public static string licenseExpiryMsgFormat {
            get {
                return ResourceManager.GetString("licenseExpiryMsgFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Licencja wygasła.
        /// </summary>
        public static string licenseExpiredMsg {
            get {
                return ResourceManager.GetString("licenseExpiredMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Brak licencji.
        /// </summary>
        public static string notLicensedMsg {
            get {
                return ResourceManager.GetString("notLicensedMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Słaba.
        /// </summary>
        public static string hardware_poor {
            get {
                return ResourceManager.GetString("hardware_poor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dobra.
        /// </summary>
        public static string hardware_marginal {
            get {
                return ResourceManager.GetString("hardware_marginal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Doskonała.
        /// </summary>
        public static string hardware_good {
            get {
                return ResourceManager.GetString("hardware_good", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Status lokalizacji.
        /// </summary>
        public static string positionStatus {
            get {
                return ResourceManager.GetString("positionStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dokładność w pionie.
        /// </summary>
        public static string verticalPrecision {
            get {
                return ResourceManager.GetString("verticalPrecision", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Status GNSS.
        /// </summary>
        public static string gnssStatus {
            get {
                return ResourceManager.GetString("gnssStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Otwórz Portal internetowy pomocy.
        /// </summary>
        public static string openOnlineHelpPortal {
            get {
                return ResourceManager.GetString("openOnlineHelpPortal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rozłączono.
        /// </summary>
        public static string notConnected {
            get {
                return ResourceManager.GetString("notConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Połączony.
        /// </summary>
        public static string connected {
            get {
                return ResourceManager.GetString("connected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wygasła.
        /// </summary>
        public static string expired {
            get {
                return ResourceManager.GetString("expired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Brak licencji.
        /// </summary>
        public static string notLicensed {
            get {
                return ResourceManager.GetString("notLicensed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ważne do.
        /// </summary>
        public static string expiry {
            get {
                return ResourceManager.GetString("expiry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nie zarejestrowano żadnych danych..
        /// </summary>
        public static string noDataReceived {
            get {
                return ResourceManager.GetString("noDataReceived", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stosowane.
        /// </summary>
        public static string used {
            get {
                return ResourceManager.GetString("used", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Śledzone.
        /// </summary>
        public static string tracked {
            get {
                return ResourceManager.GetString("tracked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Protokół.
        /// </summary>
        public static string protocol {
            get {
                return ResourceManager.GetString("protocol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Port.
        /// </summary>
        public static string port {
            get {
                return ResourceManager.GetString("port", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Konto.
        /// </summary>
        public static string account {
            get {
                return ResourceManager.GetString("account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trwa aktualizacja oprogramowania sprzętowego.
        ///
        ///Nie wyłączaj urządzenia mobilnego ani w żaden inny sposób nie zakłócaj procesu aktualizacji..
        /// </summary>
        public static string firmwareUpdateMessage {
            get {
                return ResourceManager.GetString("firmwareUpdateMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Żeby dokończyć tę aktualizację, wyjmij z antena bezprzewodowego bateryjkę i wymień ją na nową. Instalacja nowego oprogramowania sprzętowego rozpocznie się, gdy tylko włożysz do antena nową bateryjkę..
        /// </summary>
        public static string batteryNeeded {
            get {
                return ResourceManager.GetString("batteryNeeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Użyj własnego serwera.
        /// </summary>
        public static string localNtrip {
            get {
                return ResourceManager.GetString("localNtrip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do tej funkcji wymagany jest plan usługi Catalyst. Jeśli aktualnie korzystasz z bezpłatnej wersji Catalyst, od teraz nie będziesz mieć dostępu do następujących funkcji: 
        ///
        ///- Ogólna pozioma precyzja urządzenia TCU dostarczająca wymaganych, a czasami lepszych wyników dla różnych aplikacji, na przykład GIS/Mapping (GIS/mapowanie) i integrację z platformą Elevate.
        ///- Dostęp do punktów montażu usługi korekcji Catalyst powoduje integrację z najpopularniejszymi wiodącymi w branży aplikacjami pomiarowymi i GIS, które są urzeczywistniane przez technologię Bluetooth
        ///- Dostęp do wyników Carrier Phase i Real-Ti [Koniec tekstu] .
        /// </summary>
        public static string freeLicenseNoCorrectionsCatalyst {
            get {
                return ResourceManager.GetString("freeLicenseNoCorrectionsCatalyst", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trwa oczekiwanie na zatrzymanie usługi Catalyst.
        /// </summary>
        public static string waitingForCatalystToStop {
            get {
                return ResourceManager.GetString("waitingForCatalystToStop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upewnij się, że żadna inna aplikacja nie używa nadal urządzenia Catalyst.
        /// </summary>
        public static string ensureAnotherApplicationIsNotStillUsingCatalyst {
            get {
                return ResourceManager.GetString("ensureAnotherApplicationIsNotStillUsingCatalyst", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Antena Catalyst połączyła się poprzez {0}.
        /// </summary>
        public static string catalystAntennaConnected {
            get {
                return ResourceManager.GetString("catalystAntennaConnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lokalizacja.
        /// </summary>
        public static string location {
            get {
                return ResourceManager.GetString("location", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wysokość.
        /// </summary>
        public static string altitude {
            get {
                return ResourceManager.GetString("altitude", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Konfiguracja lokalizacji zaślepki nie powiodła się. Skontaktuj się z pomocą techniczną firmy :company..
        /// </summary>
        public static string mockLocationSetupFailed {
            get {
                return ResourceManager.GetString("mockLocationSetupFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Konfiguracja lokalizacji zaślepki nie powiodła się — w ustawieniach Opcji programowania nie znaleziono żadnej aplikacji Fused Location Provider lub GPS Emulator.
        /// </summary>
        public static string mockLocationSetupFailedNoDeveloperOptions {
            get {
                return ResourceManager.GetString("mockLocationSetupFailedNoDeveloperOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Żaden punkt montażu Ntrip nie został wybrany.
        /// </summary>
        public static string noNtripMountPointSelected {
            get {
                return ResourceManager.GetString("noNtripMountPointSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nie znaleziono subskrypcji użytkownika.
        /// </summary>
        public static string noSubscriptionFound {
            get {
                return ResourceManager.GetString("noSubscriptionFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sprawdź subskrypcję.
        /// </summary>
        public static string checkSubscription {
            get {
                return ResourceManager.GetString("checkSubscription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Urządzenie nie jest zgodne z wymaganiami określonymi przez aplikację Catalyst.
        /// </summary>
        public static string unsupportedAntenna {
            get {
                return ResourceManager.GetString("unsupportedAntenna", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Usługa Catalyst nie może korzystać ze źródła korekty, ponieważ źródło nie jest właściwie zdefiniowane..
        /// </summary>
        public static string correctionSourceNotProperlyDefined {
            get {
                return ResourceManager.GetString("correctionSourceNotProperlyDefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nie udało się zażądać nowej subskrypcji.
        /// </summary>
        public static string subscriptionRequestFailed {
            get {
                return ResourceManager.GetString("subscriptionRequestFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Żądanie nie powiodło się ze względu na nieprawidłowy żeton.
        /// </summary>
        public static string requestRejectedInvalidToken {
            get {
                return ResourceManager.GetString("requestRejectedInvalidToken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pomoc i rozwiązywanie problemów.
        /// </summary>
        public static string helpAndTroubleshooting {
            get {
                return ResourceManager.GetString("helpAndTroubleshooting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Warunki udzielenia licencji.
        /// </summary>
        public static string licenseAgreement {
            get {
                return ResourceManager.GetString("licenseAgreement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Informacje prawne.
        /// </summary>
        public static string legal {
            get {
                return ResourceManager.GetString("legal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Warunki firm strony trzeciej.
        /// </summary>
        public static string thirdPartyTerms {
            get {
                return ResourceManager.GetString("thirdPartyTerms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Otwórz menu Dodaj korekty, aby zasubskrybować usługę korekcji.
        /// </summary>
        public static string subscriptionsSelectExplanation {
            get {
                return ResourceManager.GetString("subscriptionsSelectExplanation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Punkty docelowe w wysokościach.
        /// </summary>
        public static string targetReferenceFrame {
            get {
                return ResourceManager.GetString("targetReferenceFrame", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wykrywanie anteny....
        /// </summary>
        public static string firmwareUpdateDetectAntenna {
            get {
                return ResourceManager.GetString("firmwareUpdateDetectAntenna", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Przygotowanie odbiornika..
        /// </summary>
        public static string firmwareUpdatePrepReceiver {
            get {
                return ResourceManager.GetString("firmwareUpdatePrepReceiver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ładowanie instalatora..
        /// </summary>
        public static string firmwareUpdateLoadingInstaller {
            get {
                return ResourceManager.GetString("firmwareUpdateLoadingInstaller", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zmiana oprogramowania bootloader..
        /// </summary>
        public static string firmwareUpdateSwitchBootloader {
            get {
                return ResourceManager.GetString("firmwareUpdateSwitchBootloader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dokonywanie aktualizacji oprogramowania firmowego..
        /// </summary>
        public static string firmwareUpdateUpgradingFirmware {
            get {
                return ResourceManager.GetString("firmwareUpdateUpgradingFirmware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Przesyłanie pliku aktualizacji bluetooth.
        /// </summary>
        public static string btFirmwareUpdateTransfer {
            get {
                return ResourceManager.GetString("btFirmwareUpdateTransfer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trwa instalowanie oprogramowania bluetooth.
        /// </summary>
        public static string btFirmwareInstalling {
            get {
                return ResourceManager.GetString("btFirmwareInstalling", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pomyślnie.
        /// </summary>
        public static string success {
            get {
                return ResourceManager.GetString("success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aktualizuj oprogramowanie sprzętowe.
        /// </summary>
        public static string updateFirmware {
            get {
                return ResourceManager.GetString("updateFirmware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zainstaluj oprogramowanie.
        /// </summary>
        public static string installSoftware {
            get {
                return ResourceManager.GetString("installSoftware", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Układ odniesienia wyjścia.
        /// </summary>
        public static string gnssTargetReferenceFrame {
            get {
                return ResourceManager.GetString("gnssTargetReferenceFrame", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Geoida.
        /// </summary>
        public static string gnssGeoidModel {
            get {
                return ResourceManager.GetString("gnssGeoidModel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Średnia z punktów.
        /// </summary>
        public static string pointAverager {
            get {
                return ResourceManager.GetString("pointAverager", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wysokość anteny.
        /// </summary>
        public static string antennaHeight {
            get {
                return ResourceManager.GetString("antennaHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Komentarze.
        /// </summary>
        public static string comments {
            get {
                return ResourceManager.GetString("comments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Liczba.
        /// </summary>
        public static string count {
            get {
                return ResourceManager.GetString("count", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zakończ.
        /// </summary>
        public static string finish {
            get {
                return ResourceManager.GetString("finish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wysokość nad poziomem ziemi.
        /// </summary>
        public static string heightAtGround {
            get {
                return ResourceManager.GetString("heightAtGround", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wysokość nad poziomem ziemi (MSL).
        /// </summary>
        public static string heightAtGroundMSL {
            get {
                return ResourceManager.GetString("heightAtGroundMSL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Szerokość geograficzna.
        /// </summary>
        public static string latitude {
            get {
                return ResourceManager.GetString("latitude", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Długość geograficzna.
        /// </summary>
        public static string longitude {
            get {
                return ResourceManager.GetString("longitude", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pomiar.
        /// </summary>
        public static string measurement {
            get {
                return ResourceManager.GetString("measurement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nazwa punktu.
        /// </summary>
        public static string pointName {
            get {
                return ResourceManager.GetString("pointName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resetowanie.
        /// </summary>
        public static string reset {
            get {
                return ResourceManager.GetString("reset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zalogowano jako.
        /// </summary>
        public static string signingIn {
            get {
                return ResourceManager.GetString("signingIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wybierz z listy.
        /// </summary>
        public static string selectFromList {
            get {
                return ResourceManager.GetString("selectFromList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ft.
        /// </summary>
        public static string ft {
            get {
                return ResourceManager.GetString("ft", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to usft.
        /// </summary>
        public static string usft {
            get {
                return ResourceManager.GetString("usft", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to m.
        /// </summary>
        public static string m {
            get {
                return ResourceManager.GetString("m", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pomiary.
        /// </summary>
        public static string toolbarTitle {
            get {
                return ResourceManager.GetString("toolbarTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Komentarze do punktu.
        /// </summary>
        public static string placeholderPointComments {
            get {
                return ResourceManager.GetString("placeholderPointComments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nazwa punktu.
        /// </summary>
        public static string placeholderPointName {
            get {
                return ResourceManager.GetString("placeholderPointName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Strona startowa.
        /// </summary>
        public static string home {
            get {
                return ResourceManager.GetString("home", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Typ instrumentu.
        /// </summary>
        public static string instrumentType {
            get {
                return ResourceManager.GetString("instrumentType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adres Bluetooth.
        /// </summary>
        public static string bluetoothAddress {
            get {
                return ResourceManager.GetString("bluetoothAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Odbiornik Bluetooth.
        /// </summary>
        public static string bluetoothReceiver {
            get {
                return ResourceManager.GetString("bluetoothReceiver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Adres urządzenia.
        /// </summary>
        public static string bluetoothDeviceAddress {
            get {
                return ResourceManager.GetString("bluetoothDeviceAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nazwa urządzenia.
        /// </summary>
        public static string bluetoothDeviceName {
            get {
                return ResourceManager.GetString("bluetoothDeviceName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trwa skanowanie.
        /// </summary>
        public static string bluetoothScanningInProgress {
            get {
                return ResourceManager.GetString("bluetoothScanningInProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Skanuj urządzenia Bluetooth.
        /// </summary>
        public static string scanBluetooth {
            get {
                return ResourceManager.GetString("scanBluetooth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wyślij plik dziennika.
        /// </summary>
        public static string sendLogFile {
            get {
                return ResourceManager.GetString("sendLogFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Odwiedź społeczność Brimeto. Dostęp do najlepszych praktyk, materiałów szkoleniowych i innych.
        /// </summary>
        public static string visitBrimetoCommunity {
            get {
                return ResourceManager.GetString("visitBrimetoCommunity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ustawienia zaślepki lokalizacji.
        /// </summary>
        public static string openMockSettings {
            get {
                return ResourceManager.GetString("openMockSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aktualizacja oprogramowania sprzętowego nie powiodła się.
        /// </summary>
        public static string firmwareUpdateFailed {
            get {
                return ResourceManager.GetString("firmwareUpdateFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uwierzytelnienie .
        /// </summary>
        public static string authenticatorTitle {
            get {
                return ResourceManager.GetString("authenticatorTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Niepowodzenie.
        /// </summary>
        public static string failed {
            get {
                return ResourceManager.GetString("failed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rozpocznij uzyskiwanie poprawek z chmury z subskrypcją Catalyst Pay As You Go. Aby rozpocząć ten proces, musisz być połączony z internetem..
        /// </summary>
        public static string waitingForGpsBody {
            get {
                return ResourceManager.GetString("waitingForGpsBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Default.
        /// </summary>
        public static string referenceFrameAutoSelect {
            get {
                return ResourceManager.GetString("referenceFrameAutoSelect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CGCS2000 (Chiny).
        /// </summary>
        public static string referenceFrameCGCS2000 {
            get {
                return ResourceManager.GetString("referenceFrameCGCS2000", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to EST97 (Estonia).
        /// </summary>
        public static string referenceFrameEST97 {
            get {
                return ResourceManager.GetString("referenceFrameEST97", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ETRF2000R05 (Europa).
        /// </summary>
        public static string referenceFrameETRF2000R05 {
            get {
                return ResourceManager.GetString("referenceFrameETRF2000R05", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to GDA94 (Australia).
        /// </summary>
        public static string referenceFrameGDA94 {
            get {
                return ResourceManager.GetString("referenceFrameGDA94", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ITRF2000 (Ziemia obrotowa).
        /// </summary>
        public static string referenceFrameITRF2000 {
            get {
                return ResourceManager.GetString("referenceFrameITRF2000", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ITRF2005 (Ziemia obrotowa).
        /// </summary>
        public static string referenceFrameITRF2005 {
            get {
                return ResourceManager.GetString("referenceFrameITRF2005", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ITRF2008 (Ziemia obrotowa).
        /// </summary>
        public static string referenceFrameITRF2008 {
            get {
                return ResourceManager.GetString("referenceFrameITRF2008", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ITRF2014 (Rama statyczna).
        /// </summary>
        public static string referenceFrameITRF2014 {
            get {
                return ResourceManager.GetString("referenceFrameITRF2014", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ITRF2014 (Bieżąca Epoka.
        /// </summary>
        public static string referenceFrameITRF2014_current {
            get {
                return ResourceManager.GetString("referenceFrameITRF2014_current", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to JGD2000 (Japonia).
        /// </summary>
        public static string referenceFrameJGD2000 {
            get {
                return ResourceManager.GetString("referenceFrameJGD2000", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to MAGNA-SIRGAS (Kanada).
        /// </summary>
        public static string referenceFrameMAGNASIRGAS {
            get {
                return ResourceManager.GetString("referenceFrameMAGNASIRGAS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to NAD83(2011) (Ameryka Północna).
        /// </summary>
        public static string referenceFrameNAD832011 {
            get {
                return ResourceManager.GetString("referenceFrameNAD832011", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to NAD83(CSRS) (Kanada).
        /// </summary>
        public static string referenceFrameNAD83CSRS {
            get {
                return ResourceManager.GetString("referenceFrameNAD83CSRS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to NAD83(MA11) (USA - Marianas).
        /// </summary>
        public static string referenceFrameNAD83MA11 {
            get {
                return ResourceManager.GetString("referenceFrameNAD83MA11", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to NAD83(PA11) (USA - Paem).
        /// </summary>
        public static string referenceFrameNAD83PA11 {
            get {
                return ResourceManager.GetString("referenceFrameNAD83PA11", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to NZGD2000 (Nowa Zelandia).
        /// </summary>
        public static string referenceFrameNZGD2000 {
            get {
                return ResourceManager.GetString("referenceFrameNZGD2000", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wyłączone.
        /// </summary>
        public static string referenceFrameOff {
            get {
                return ResourceManager.GetString("referenceFrameOff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to POSGAR07 (Argentyna).
        /// </summary>
        public static string referenceFramePOSGAR07 {
            get {
                return ResourceManager.GetString("referenceFramePOSGAR07", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RGAF09 (Gujana francuska).
        /// </summary>
        public static string referenceFrameRGAF09 {
            get {
                return ResourceManager.GetString("referenceFrameRGAF09", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RGF93v2 (Francja).
        /// </summary>
        public static string referenceFrameRGF93v2 {
            get {
                return ResourceManager.GetString("referenceFrameRGF93v2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RGFG95 (Gujana francuska).
        /// </summary>
        public static string referenceFrameRGFG95 {
            get {
                return ResourceManager.GetString("referenceFrameRGFG95", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RGNC91-93 (Nowa Kaledonia).
        /// </summary>
        public static string referenceFrameRGNC9193 {
            get {
                return ResourceManager.GetString("referenceFrameRGNC9193", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RGR92 (Reunion).
        /// </summary>
        public static string referenceFrameRGR92 {
            get {
                return ResourceManager.GetString("referenceFrameRGR92", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to RGTAAF07 (Francuskie Terytoria Południowe i Antarktyczne).
        /// </summary>
        public static string referenceFrameRGTAAF07 {
            get {
                return ResourceManager.GetString("referenceFrameRGTAAF07", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SIRGAS-CON (Brazylia).
        /// </summary>
        public static string referenceFrameSIRGASCON {
            get {
                return ResourceManager.GetString("referenceFrameSIRGASCON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wymagana jest aktualizacja.
        /// </summary>
        public static string serviceNeedsInstall {
            get {
                return ResourceManager.GetString("serviceNeedsInstall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Jest aktualna.
        /// </summary>
        public static string serviceUpToDate {
            get {
                return ResourceManager.GetString("serviceUpToDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pobrano subskrypcję: {0}.
        /// </summary>
        public static string requestSuccessfulSubscriptionChanged {
            get {
                return ResourceManager.GetString("requestSuccessfulSubscriptionChanged", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pobrano wszystkie subskrypcje.
        /// </summary>
        public static string requestSuccessfulSubscriptionCleared {
            get {
                return ResourceManager.GetString("requestSuccessfulSubscriptionCleared", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Roszczenia.
        /// </summary>
        public static string paygClaimSelector {
            get {
                return ResourceManager.GetString("paygClaimSelector", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Płać tylko za to, co nosisz.
        /// </summary>
        public static string payg {
            get {
                return ResourceManager.GetString("payg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wygaśnie Minuty roszczenia .
        /// </summary>
        public static string paygClaimExpiresInMinutes {
            get {
                return ResourceManager.GetString("paygClaimExpiresInMinutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dostępne godziny na żądanie.
        /// </summary>
        public static string paygHoursAvailable {
            get {
                return ResourceManager.GetString("paygHoursAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Status.
        /// </summary>
        public static string status {
            get {
                return ResourceManager.GetString("status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Height: (Normal).
        /// </summary>
        public static string height {
            get {
                return ResourceManager.GetString("height", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Height: (Elipsoidal).
        /// </summary>
        public static string ellipsoidalHeight {
            get {
                return ResourceManager.GetString("ellipsoidalHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Height: (Orto).
        /// </summary>
        public static string orthometricHeight {
            get {
                return ResourceManager.GetString("orthometricHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bluetooth jest wyłączone.
        /// </summary>
        public static string bluetoothDisabled {
            get {
                return ResourceManager.GetString("bluetoothDisabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dostępne aktualizacje.
        /// </summary>
        public static string updatesAvailable {
            get {
                return ResourceManager.GetString("updatesAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nr serii.
        /// </summary>
        public static string serialNumber {
            get {
                return ResourceManager.GetString("serialNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Catalyst.
        /// </summary>
        public static string socketServiceLabel {
            get {
                return ResourceManager.GetString("socketServiceLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Powrót do aplikacji, aby wyświetlić lokalizację urządzenia i ustawienia Ntrip.
        /// </summary>
        public static string socketServiceNotification {
            get {
                return ResourceManager.GetString("socketServiceNotification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nie udało się uzyskać licencji od serwera .
        /// </summary>
        public static string failedToGetLicenseFromServer {
            get {
                return ResourceManager.GetString("failedToGetLicenseFromServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Catalyst (wersja usługi {0}).
        /// </summary>
        public static string CatalystServiceVersion {
            get {
                return ResourceManager.GetString("CatalystServiceVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Możesz wprowadzić połączenie tylko wtedy, gdy jesteś online.
        /// </summary>
        public static string paygNeedsToBeOnlineToStartOrExtend {
            get {
                return ResourceManager.GetString("paygNeedsToBeOnlineToStartOrExtend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to GDA2020 (Australia).
        /// </summary>
        public static string referenceFrameGDA2020 {
            get {
                return ResourceManager.GetString("referenceFrameGDA2020", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to NAD83(CSRS) 1997 statyczny (Kanada).
        /// </summary>
        public static string referenceFrameNAD83CSRS1997 {
            get {
                return ResourceManager.GetString("referenceFrameNAD83CSRS1997", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to NAD83(CSRS) 2002 statyczny (Kanada).
        /// </summary>
        public static string referenceFrameNAD83CSRS2002 {
            get {
                return ResourceManager.GetString("referenceFrameNAD83CSRS2002", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to NAD83(CSRS) 2010 statyczny (Kanada).
        /// </summary>
        public static string referenceFrameNAD83CSRS2010 {
            get {
                return ResourceManager.GetString("referenceFrameNAD83CSRS2010", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Catalyst wymaga dostępu do lokalizacji w celu nawiązania połączenia z urządzeniem za pośrednictwem technologii Bluetooth Low Energy. Włącz zezwolenie.
        /// </summary>
        public static string missingPermissionsRationale {
            get {
                return ResourceManager.GetString("missingPermissionsRationale", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Łączenie z urządzeniem.
        /// </summary>
        public static string connectWithDevice {
            get {
                return ResourceManager.GetString("connectWithDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wylogowanie nie jest możliwe, gdy jesteś off-line.
        /// </summary>
        public static string canNotLogoutWhileOffline {
            get {
                return ResourceManager.GetString("canNotLogoutWhileOffline", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Próba usunięcia zajętego czujnika.
        /// </summary>
        public static string sensorOccupied {
            get {
                return ResourceManager.GetString("sensorOccupied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tryb rejestrowania.
        /// </summary>
        public static string targetReferenceFrameMode {
            get {
                return ResourceManager.GetString("targetReferenceFrameMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Żadne urządzenia nie są skonfigurowane do połączenia za pośrednictwem technologii Bluetooth.
        /// </summary>
        public static string noBTDeviceConfigured {
            get {
                return ResourceManager.GetString("noBTDeviceConfigured", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sprawdź ustawienia Bluetooth.
        /// </summary>
        public static string pleaseCheckBTSettings {
            get {
                return ResourceManager.GetString("pleaseCheckBTSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Źródło korekty.
        /// </summary>
        public static string correctionSource {
            get {
                return ResourceManager.GetString("correctionSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sprawdź połączenie z Internetem i odbiór RTK.
        /// </summary>
        public static string checkInternetOrRTK {
            get {
                return ResourceManager.GetString("checkInternetOrRTK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Włącz funkcję korekcji RTX.
        /// </summary>
        public static string useRTXCorrection {
            get {
                return ResourceManager.GetString("useRTXCorrection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rejestruj informacje o licencji.
        /// </summary>
        public static string logLicenseInfo {
            get {
                return ResourceManager.GetString("logLicenseInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rejestrowanie danych licencji.
        /// </summary>
        public static string devSettingsLogLicenseInfo {
            get {
                return ResourceManager.GetString("devSettingsLogLicenseInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Autoryzacja w ramce nieudana.
        /// </summary>
        public static string ntripAuthorizationFailed {
            get {
                return ResourceManager.GetString("ntripAuthorizationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Twoja usługa Catalyst jest zainstalowana, ale można jej używać tylko za pomocą aplikacji Catalyst.
        /// </summary>
        public static string catalystServiceTooOld {
            get {
                return ResourceManager.GetString("catalystServiceTooOld", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Czy na pewno chcesz przedłużyć okres ważności tego żądania?.
        /// </summary>
        public static string confirmPaygExtend {
            get {
                return ResourceManager.GetString("confirmPaygExtend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Czy na pewno chcesz uzyskać dostęp do poprawek za pośrednictwem tego roszczenia? Po uzyskaniu dostępu do poprawek subskrypcja na żądanie naliczy opłaty za same poprawki..
        /// </summary>
        public static string confirmPaygStart {
            get {
                return ResourceManager.GetString("confirmPaygStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Czy jesteś pewien, że nie chcesz podłączyć anteny Catalyst?.
        /// </summary>
        public static string confirmPaygStartNoAntenna {
            get {
                return ResourceManager.GetString("confirmPaygStartNoAntenna", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nie.
        /// </summary>
        public static string no {
            get {
                return ResourceManager.GetString("no", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Przedłużono, aby wygasło {0}.
        /// </summary>
        public static string paygExtended {
            get {
                return ResourceManager.GetString("paygExtended", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nie udało się rozpocząć subskrypcji na żądanie.
        /// </summary>
        public static string paygFailed {
            get {
                return ResourceManager.GetString("paygFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rozpoczęto subskrypcję na żądanie, aby wygasło {0}.
        /// </summary>
        public static string paygStarted {
            get {
                return ResourceManager.GetString("paygStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Jeśli korzystasz z anteny APS, uzyskaj dostęp do punktów montażu RTN poprzez subskrypcję RTN. Jeśli nie jesteś obecnie zasubskrybowany do punktu montażu RTN, skontaktuj się z nami.
        /// </summary>
        public static string availableSubscriptions {
            get {
                return ResourceManager.GetString("availableSubscriptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Catalyst - lokalizacja zaślepki.
        /// </summary>
        public static string mockLocationServiceLabel {
            get {
                return ResourceManager.GetString("mockLocationServiceLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aplikacja Catalyst dostarcza lokalizację do innych aplikacji na urządzeniu mobilnym. Maksymalizuj aplikację, aby wyświetlić szczegółowe informacje o połączeniu antena/poprawka..
        /// </summary>
        public static string mockLocationServiceNotification {
            get {
                return ResourceManager.GetString("mockLocationServiceNotification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zaloguj się.
        /// </summary>
        public static string anotherSignin {
            get {
                return ResourceManager.GetString("anotherSignin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ustawienia.
        /// </summary>
        public static string settings {
            get {
                return ResourceManager.GetString("settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Płatność za pośrednictwem aplikacji.
        /// </summary>
        public static string loadpayg {
            get {
                return ResourceManager.GetString("loadpayg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Odbiornik.
        /// </summary>
        public static string receiver {
            get {
                return ResourceManager.GetString("receiver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tak.
        /// </summary>
        public static string yes {
            get {
                return ResourceManager.GetString("yes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pay As You Go.
        /// </summary>
        public static string devSettingsOnDemandClaimDuration {
            get {
                return ResourceManager.GetString("devSettingsOnDemandClaimDuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wydłużenie w {0} minuty.
        /// </summary>
        public static string paygExtendN {
            get {
                return ResourceManager.GetString("paygExtendN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Konto Catalyst.
        /// </summary>
        public static string catalystAccount {
            get {
                return ResourceManager.GetString("catalystAccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ustawienia NMEA.
        /// </summary>
        public static string NMEAsettings {
            get {
                return ResourceManager.GetString("NMEAsettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Źródło pozycji.
        /// </summary>
        public static string PositionSource {
            get {
                return ResourceManager.GetString("PositionSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Konfiguracja GNSS.
        /// </summary>
        public static string GNSSConfiguration {
            get {
                return ResourceManager.GetString("GNSSConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Licencje sprzętu.
        /// </summary>
        public static string HardwareLicenses {
            get {
                return ResourceManager.GetString("HardwareLicenses", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ustawienia aplikacji.
        /// </summary>
        public static string ApplicationSettings {
            get {
                return ResourceManager.GetString("ApplicationSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Podłącz źródło pozycji.
        /// </summary>
        public static string ConnectPositionSource {
            get {
                return ResourceManager.GetString("ConnectPositionSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stuknij w klawisz Ustaw źródło pozycji poniżej, aby wykonać autouaktualnienie oprogramowania sprzętowego i oprogramowania.
        /// </summary>
        public static string SetUpPositionSourceHelp {
            get {
                return ResourceManager.GetString("SetUpPositionSourceHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ustaw źródło pozycji.
        /// </summary>
        public static string SetUpPositionSourceButton {
            get {
                return ResourceManager.GetString("SetUpPositionSourceButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Brak dostępnych licencji.
        /// </summary>
        public static string noLicensesAvailable {
            get {
                return ResourceManager.GetString("noLicensesAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nie udało się zastosować żadnego wyboru licencji sprzętu.
        /// </summary>
        public static string HardwareLicensesFailedApplyOption {
            get {
                return ResourceManager.GetString("HardwareLicensesFailedApplyOption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wszystkie opcje z licencji sprzętu zostały pomyślnie zastosowane do Twojego źródła pozycji.
        /// </summary>
        public static string HardwareLicensesSuccessApplyOption {
            get {
                return ResourceManager.GetString("HardwareLicensesSuccessApplyOption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Przywróć domyślne ustawienia bramy do programowania.
        /// </summary>
        public static string DeveloperGatewayRestoreDefaultSettings {
            get {
                return ResourceManager.GetString("DeveloperGatewayRestoreDefaultSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Licencje.
        /// </summary>
        public static string licenses {
            get {
                return ResourceManager.GetString("licenses", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Powiadomienie o płatności za pośrednictwem.
        /// </summary>
        public static string paygAlertTitle {
            get {
                return ResourceManager.GetString("paygAlertTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nieaktywny.
        /// </summary>
        public static string inactiveClaim {
            get {
                return ResourceManager.GetString("inactiveClaim", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hour: (Hour).
        /// </summary>
        public static string hour {
            get {
                return ResourceManager.GetString("hour", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Godziny.
        /// </summary>
        public static string hours {
            get {
                return ResourceManager.GetString("hours", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minuta.
        /// </summary>
        public static string minute {
            get {
                return ResourceManager.GetString("minute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minuty.
        /// </summary>
        public static string minutes {
            get {
                return ResourceManager.GetString("minutes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wydłużenie.
        /// </summary>
        public static string paygActionExtend {
            get {
                return ResourceManager.GetString("paygActionExtend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start.
        /// </summary>
        public static string paygActionStart {
            get {
                return ResourceManager.GetString("paygActionStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Typ.
        /// </summary>
        public static string paygType {
            get {
                return ResourceManager.GetString("paygType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rozpoczęcie w {0} minuty.
        /// </summary>
        public static string paygStartN {
            get {
                return ResourceManager.GetString("paygStartN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ustugi Pay As You Go.
        /// </summary>
        public static string catalystOnDemand {
            get {
                return ResourceManager.GetString("catalystOnDemand", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Roszczenie na żądanie wygasło.
        /// </summary>
        public static string catalystOnDemandExpired {
            get {
                return ResourceManager.GetString("catalystOnDemandExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OK.
        /// </summary>
        public static string ok {
            get {
                return ResourceManager.GetString("ok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wydłuż sesję.
        /// </summary>
        public static string extendSession {
            get {
                return ResourceManager.GetString("extendSession", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dismiss.
        /// </summary>
        public static string dismiss {
            get {
                return ResourceManager.GetString("dismiss", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ogólny błąd.
        /// </summary>
        public static string genericErrorHeader {
            get {
                return ResourceManager.GetString("genericErrorHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pay As You Go nie jest dostępny. Sprawdź subskrypcję.
        /// </summary>
        public static string OnDemandNotAvailableError {
            get {
                return ResourceManager.GetString("OnDemandNotAvailableError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Optymalizacja baterii.
        /// </summary>
        public static string batteryOptimization {
            get {
                return ResourceManager.GetString("batteryOptimization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to W ustawieniach optymalizacji baterii na urządzeniu mobilnym wyszukaj telefon Catalyst i wybierz opcję Nie optymalizuj.
        /// </summary>
        public static string batteryOptimizationHelp {
            get {
                return ResourceManager.GetString("batteryOptimizationHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Otwórz ustawienia optymalizacji baterii.
        /// </summary>
        public static string openBatteryOptimizationSettings {
            get {
                return ResourceManager.GetString("openBatteryOptimizationSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to W systemie SDK nie znaleziono ustawień optymalizacji baterii.
        /// </summary>
        public static string batteryOptimizationSetupFailed {
            get {
                return ResourceManager.GetString("batteryOptimizationSetupFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SBAS.
        /// </summary>
        public static string sbas {
            get {
                return ResourceManager.GetString("sbas", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Użyj poprawek z SBAS.
        /// </summary>
        public static string useSbas {
            get {
                return ResourceManager.GetString("useSbas", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to wypróbuj ponownie.
        /// </summary>
        public static string retry {
            get {
                return ResourceManager.GetString("retry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to External.
        /// </summary>
        public static string integratedReceiver {
            get {
                return ResourceManager.GetString("integratedReceiver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rozłączanie odbiornika zewnętrznego.
        /// </summary>
        public static string disconnectingFromReceiver {
            get {
                return ResourceManager.GetString("disconnectingFromReceiver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aby wyszukać urządzenia Bluetooth w pobliżu, musisz włączyć lokalizację (Nie chodzi o pozycjonowanie)!.
        /// </summary>
        public static string PleaseEnableLocationForBTScan {
            get {
                return ResourceManager.GetString("PleaseEnableLocationForBTScan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Akumulator odbiornika jest prawie rozładowany.
        /// </summary>
        public static string externalReceiverBatteryLowNotification {
            get {
                return ResourceManager.GetString("externalReceiverBatteryLowNotification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Odbiorniki wykryły baterię {0}%.
        /// </summary>
        public static string ExternalReceiverBatteryStatusText {
            get {
                return ResourceManager.GetString("ExternalReceiverBatteryStatusText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aby korzystać z technologii Bluetooth: 
        ///
        ///Podłącz anteny EM100, RTX lub starszej generacji.
        ///
        ///Anteny APS muszą być podłączone, jeżeli chcesz korzystać z usług Catalyst..
        /// </summary>
        public static string em100notAttached {
            get {
                return ResourceManager.GetString("em100notAttached", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Odbiornik zewnętrzny ładuje się ({0}%).
        /// </summary>
        public static string ExternalReceiverBatteryChargingText {
            get {
                return ResourceManager.GetString("ExternalReceiverBatteryChargingText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Konfiguracja wysokości geoidy.
        /// </summary>
        public static string ConfigureGeoidHeight {
            get {
                return ResourceManager.GetString("ConfigureGeoidHeight", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Włącz technologię Bluetooth.
        /// </summary>
        public static string enableBluetooth {
            get {
                return ResourceManager.GetString("enableBluetooth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aby używać funkcji technologii Bluetooth, musisz ją włączyć..
        /// </summary>
        public static string enableBluetoothDesc {
            get {
                return ResourceManager.GetString("enableBluetoothDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Upewnij się, że adres URL jest poprawny i spróbuj ponownie.
        /// </summary>
        public static string settingUrlNotWorking {
            get {
                return ResourceManager.GetString("settingUrlNotWorking", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Anuluj.
        /// </summary>
        public static string cancel {
            get {
                return ResourceManager.GetString("cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Usługa Catalyst wymaga przesłania urządzeniom mobilnym do lokalnych ustawień..
        /// </summary>
        public static string sendLocalSettings {
            get {
                return ResourceManager.GetString("sendLocalSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Model wysokości geoidy.
        /// </summary>
        public static string GeoidHeightModel {
            get {
                return ResourceManager.GetString("GeoidHeightModel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dane wyjścia NMEA 0183.
        /// </summary>
        public static string nmea0183DataOutput {
            get {
                return ResourceManager.GetString("nmea0183DataOutput", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opcjonalne wyjście NMEA na odbiorniku. Po wybraniu odbiornik wysyła komunikaty GPRMC i GPGGA do portu UART..
        /// </summary>
        public static string nmea0183DataOutputHelp {
            get {
                return ResourceManager.GetString("nmea0183DataOutputHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wyjście punktu NMEA nie jest dostępne dla tego urządzenia. NMEA GPRMC i komunikaty GPGGA będą jednak wysyłane do UART..
        /// </summary>
        public static string DeviceDoesNotSupportNMEAOutputMessage {
            get {
                return ResourceManager.GetString("DeviceDoesNotSupportNMEAOutputMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Porty urządzenia NMEA.
        /// </summary>
        public static string NmeaDevicePorts {
            get {
                return ResourceManager.GetString("NmeaDevicePorts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wyjście NMEA nie jest dostępne. Zamknij okno w celu połączenia z urządzeniem GNSS..
        /// </summary>
        public static string ConfigureNMEAOutputConnectFirstMessage {
            get {
                return ResourceManager.GetString("ConfigureNMEAOutputConnectFirstMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stosowanie.
        /// </summary>
        public static string applySettings {
            get {
                return ResourceManager.GetString("applySettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Custom Epoch.
        /// </summary>
        public static string UseCustomEpoch {
            get {
                return ResourceManager.GetString("UseCustomEpoch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Epok niestandardowych.
        /// </summary>
        public static string userEpoch {
            get {
                return ResourceManager.GetString("userEpoch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Geoida jest niedostępna w tym tryb. Czy chcesz pobrać najnowszą geoidę?.
        /// </summary>
        public static string ConfigureGeoidAskDownloadMessage {
            get {
                return ResourceManager.GetString("ConfigureGeoidAskDownloadMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Uaktualnienie.
        /// </summary>
        public static string ConfigureGeoidAskDownloadTitle {
            get {
                return ResourceManager.GetString("ConfigureGeoidAskDownloadTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Odbiornik +20 (domyślnie).
        /// </summary>
        public static string ConfigureGeoidHeightDefault {
            get {
                return ResourceManager.GetString("ConfigureGeoidHeightDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tryb wyświetlania geoidy.
        /// </summary>
        public static string ConfigureGeoidHeightDisplayMode {
            get {
                return ResourceManager.GetString("ConfigureGeoidHeightDisplayMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Geoida +20.
        /// </summary>
        public static string ConfigureGeoidHeightGeoid {
            get {
                return ResourceManager.GetString("ConfigureGeoidHeightGeoid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Przekształcone wyjście +20.
        /// </summary>
        public static string ConfigureGeoidHeightTransformed {
            get {
                return ResourceManager.GetString("ConfigureGeoidHeightTransformed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Brakuje Geoidy . Pobranie nowszej wersji może spowodować usunięcie istniejącej..
        /// </summary>
        public static string ConfigureGeoidAskUpdateMessage {
            get {
                return ResourceManager.GetString("ConfigureGeoidAskUpdateMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aktualizuj.
        /// </summary>
        public static string ConfigureGeoidAskUpdateTitle {
            get {
                return ResourceManager.GetString("ConfigureGeoidAskUpdateTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pobierz.
        /// </summary>
        public static string download {
            get {
                return ResourceManager.GetString("download", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aktualizuj.
        /// </summary>
        public static string update {
            get {
                return ResourceManager.GetString("update", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto (zalecane).
        /// </summary>
        public static string correctionSourceAuto {
            get {
                return ResourceManager.GetString("correctionSourceAuto", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Usługa Catalyst wykorzystuje najlepsze dostępne źródło korekty. Jeśli używane są antena APS Correction Hub lub serwer Brimeto RTN (Catalyst Pay As You Go), poprawki są od nich pobierane z niektórych Twoich aplikacji GIS..
        /// </summary>
        public static string correctionSourceAutoDescription {
            get {
                return ResourceManager.GetString("correctionSourceAutoDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Automatyczne (brak subskrypcji Catalyst).
        /// </summary>
        public static string correctionSourceAutoNotCatalyst {
            get {
                return ResourceManager.GetString("correctionSourceAutoNotCatalyst", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Własny serwer korekty.
        /// </summary>
        public static string correctionSourceCustomLocal {
            get {
                return ResourceManager.GetString("correctionSourceCustomLocal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Catalyst używa danych poprawek dostarczonych z serwera Ntrip skonfigurowanego bezpośrednio w aplikacji.
        /// </summary>
        public static string correctionSourceCustomLocalDescription {
            get {
                return ResourceManager.GetString("correctionSourceCustomLocalDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Data zakończenia.
        /// </summary>
        public static string endDate {
            get {
                return ResourceManager.GetString("endDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zastosuj licencję sprzętu.
        /// </summary>
        public static string hardwareLicenseApply {
            get {
                return ResourceManager.GetString("hardwareLicenseApply", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Opcja.
        /// </summary>
        public static string hardwareLicenseInstallOption {
            get {
                return ResourceManager.GetString("hardwareLicenseInstallOption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Połącz się z dostępnym źródłem pozycji, aby zastosować licencję sprzętu.
        /// </summary>
        public static string hardwareLicenseNotAvailableConnect {
            get {
                return ResourceManager.GetString("hardwareLicenseNotAvailableConnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aktualna wersja oprogramowania sprzętowego povera jest niedostępna, dlatego opcja licencji sprzętu będzie niedostępna. Zaktualizuj urządzenie , zanim zastosujesz licencję sprzętu.
        /// </summary>
        public static string hardwareLicenseNotSupported {
            get {
                return ResourceManager.GetString("hardwareLicenseNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Typ subskrypcji.
        /// </summary>
        public static string hardwareLicenseSubscriptionType {
            get {
                return ResourceManager.GetString("hardwareLicenseSubscriptionType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Data rozpoczęcia.
        /// </summary>
        public static string startDate {
            get {
                return ResourceManager.GetString("startDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Błąd podczas zapisywania ustawień udostępnionych użytkownikowi..
        /// </summary>
        public static string saveSharedUserSettingsError {
            get {
                return ResourceManager.GetString("saveSharedUserSettingsError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wystąpił błąd podczas odczytu pliku.  Sprawdź, czy plik nie zawiera usług wspólnego ustawienia użytkownika..
        /// </summary>
        public static string loadSharedUserSettingsError {
            get {
                return ResourceManager.GetString("loadSharedUserSettingsError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Nie wybrano roszczenia na żądanie.
        /// </summary>
        public static string noOnDemandClaimSelected {
            get {
                return ResourceManager.GetString("noOnDemandClaimSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Epoka musi być numerem w formacie D.DD. Przykład: 2010,16.
        /// </summary>
        public static string epochErrorFormat {
            get {
                return ResourceManager.GetString("epochErrorFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Epoka musi mieścić się w zakresie od 1980 do 2200..
        /// </summary>
        public static string epochErrorRange {
            get {
                return ResourceManager.GetString("epochErrorRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Geoida.
        /// </summary>
        public static string geoid {
            get {
                return ResourceManager.GetString("geoid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Urządzenia znaleziono w pobliżu.
        /// </summary>
        public static string connectPopupTitle {
            get {
                return ResourceManager.GetString("connectPopupTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Urządzenia Bluetooth.
        /// </summary>
        public static string bluetoothDevices {
            get {
                return ResourceManager.GetString("bluetoothDevices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Porty.
        /// </summary>
        public static string connectToPositionSource {
            get {
                return ResourceManager.GetString("connectToPositionSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Połącz.
        /// </summary>
        public static string connect {
            get {
                return ResourceManager.GetString("connect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Catalyst.
        /// </summary>
        public static string obvibexServiceLabel {
            get {
                return ResourceManager.GetString("obvibexServiceLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Powrót do aplikacji w celu wyświetlenia lokalizacji urządzenia i ustawień Ntrip.
        /// </summary>
        public static string obvibexServiceNotification {
            get {
                return ResourceManager.GetString("obvibexServiceNotification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wybrany odbiornik nie jest obsługiwany.
        /// </summary>
        public static string selectedReceiverNotSupported {
            get {
                return ResourceManager.GetString("selectedReceiverNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parowane urządzenia.
        /// </summary>
        public static string pairedDevices {
            get {
                return ResourceManager.GetString("pairedDevices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sparuj kolejne urządzenie.
        /// </summary>
        public static string pairAnotherDevice {
            get {
                return ResourceManager.GetString("pairAnotherDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sprawdzanie ram geoidy.
        /// </summary>
        public static string checkingGeoidUpdate {
            get {
                return ResourceManager.GetString("checkingGeoidUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Polityka prywatności.
        /// </summary>
        public static string privacyPolicy {
            get {
                return ResourceManager.GetString("privacyPolicy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wszelkie prawa zastrzeżone.
        /// </summary>
        public static string allRightsReserved {
            get {
                return ResourceManager.GetString("allRightsReserved", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Trwa aktualizacja oprogramowania firmowego.
        ///
        ///Nie wyłączaj smartfona ani innego urządzenia mobilnego lub nie zakłócaj procesu aktualizacji w żaden inny sposób..
        /// </summary>
        public static string da2firmwareUpdateMessage {
            get {
                return ResourceManager.GetString("da2firmwareUpdateMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wybierz plik POWER.upd.
        /// </summary>
        public static string selectFirmwareFile {
            get {
                return ResourceManager.GetString("selectFirmwareFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Połączenie wygaśnie.
        /// </summary>
        public static string connectionLinkDown {
            get {
                return ResourceManager.GetString("connectionLinkDown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Antena nie jest podłączona do urządzenia mobilnego z użyciem przewodu USB.
        ///
        ///Nie wyłączaj smartfona ani innego urządzenia mobilnego podczas aktualizacji. Pozwól na zakończenie aktualizacji, w przeciwnym razie odbiornik wejdzie w stan nieprzewidywalny i może zajść potrzeba jego ponownego ustawienia z Interfejsem Użytkownika Static Role..
        /// </summary>
        public static string cancelDAFirmwareMessage {
            get {
                return ResourceManager.GetString("cancelDAFirmwareMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ostrzeżenie.
        /// </summary>
        public static string cancelDAFirmwareTitle {
            get {
                return ResourceManager.GetString("cancelDAFirmwareTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Usuń dziennik.
        /// </summary>
        public static string devSettingsTPSDKLoggingDelete {
            get {
                return ResourceManager.GetString("devSettingsTPSDKLoggingDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ID urządzenia.
        /// </summary>
        public static string deviceID {
            get {
                return ResourceManager.GetString("deviceID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pobieranie aktualizacji oprogramowania sprzętowego…
        ///
        ///Trwa pobieranie aktualizacji oprogramowania sprzętowego ze sklepu Google Play..
        /// </summary>
        public static string downloadingFirmwareUpdate {
            get {
                return ResourceManager.GetString("downloadingFirmwareUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Wyświetl informacje o wersji.
        /// </summary>
        public static string showReleaseInfo {
            get {
                return ResourceManager.GetString("showReleaseInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dostępne.
        /// </summary>
        public static string firmwareAvailable {
            get {
                return ResourceManager.GetString("firmwareAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Zainstalowane.
        /// </summary>
        public static string firmwareInstalled {
            get {
                return ResourceManager.GetString("firmwareInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Brak.
        /// </summary>
        public static string notAvailable {
            get {
                return ResourceManager.GetString("notAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Azymut.
        /// </summary>
        public static string azimuth_header {
            get {
                return ResourceManager.GetString("azimuth_header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kąt.
        /// </summary>
        public static string elevation_header {
            get {
                return ResourceManager.GetString("elevation_header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sygnał L1.
        /// </summary>
        public static string l1snr_header {
            get {
                return ResourceManager.GetString("l1snr_header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sygnał L2.
        /// </summary>
        public static string l2snr_header {
            get {
                return ResourceManager.GetString("l2snr_header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sygnał satelity.
        /// </summary>
        public static string satellite_snr {
            get {
                return ResourceManager.GetString("satellite_snr", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mapa w rzucie z góry.
        /// </summary>
        public static string skyplot {
            get {
                return ResourceManager.GetString("skyplot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sygnał.
        /// </summary>
        public static string snr_header {
            get {
                return ResourceManager.GetString("snr_header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Konstelacja.
        /// </summary>
        public static string constellation {
            get {
                return ResourceManager.GetString("constellation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Podsumowanie konstelacji.
        /// </summary>
        public static string constellationSummary {
            get {
                return ResourceManager.GetString("constellationSummary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pokaż więcej.
        /// </summary>
        public static string showMore {
            get {
                return ResourceManager.GetString("showMore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pokaż mniej.
        /// </summary>
        public static string showLess {
            get {
                return ResourceManager.GetString("showLess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Resetuj.
        /// </summary>
        public static string resetReceiverAfterDisconnect {
            get {
                return ResourceManager.GetString("resetReceiverAfterDisconnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Udostępnianie lokalizacji.
        /// </summary>
        public static string locationSharing {
            get {
                return ResourceManager.GetString("locationSharing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Aby aplikacja Catalyst udostępniała swoją lokalizację, musisz zezwolić na przesyłanie powiadomień z aplikacji w ustawieniach iOS.
        /// </summary>
        public static string enableiOSNotifications {
            get {
                return ResourceManager.GetString("enableiOSNotifications", resourceCulture);
            }
        }
    }
}
