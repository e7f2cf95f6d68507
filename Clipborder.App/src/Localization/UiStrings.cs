/*
 * Builds four fixed sets of tray-menu and settings-window text, one per supported language, and
 * hands out the matching set by language code. Each text item is a required init-only property, so
 * every table below must assign all of them or the object initializer will not compile, and no set
 * can be changed once built. For() only picks one of the four static instances, so all callers
 * asking for the same language share one object. Adding a new string means adding a property here
 * and a value in all four tables.
 */
namespace Clipborder.App.Localization;

/// <summary>トレイ/設定画面の表示文字列を言語ごとに切り替える（ja/en/zh-Hant/ko）。</summary>
public sealed class UiStrings
{
    /// <summary>
    /// The Tray properties hold the labels of the tray menu items; like every property here,
    /// `required` makes each of the four tables assign it.
    /// </summary>
    public required string TrayPause { get; init; }
    public required string TrayAutostart { get; init; }
    public required string TraySettings { get; init; }
    public required string TrayHelp { get; init; }
    public required string TrayCheckUpdates { get; init; }
    public required string TraySyncNow { get; init; }
    public required string TraySignIn { get; init; }
    public required string TraySignOut { get; init; }
    public required string TrayManageSubscription { get; init; }
    public required string TrayExit { get; init; }
    /// <summary>
    /// These status texts report the outcome of sign-in attempts. SignInInProgress covers a sign-in
    /// that is already under way, and SignInTimeout covers one that was never finished in the
    /// browser.
    /// </summary>
    public required string SignedIn { get; init; }
    public required string SignedOut { get; init; }
    public required string SignInFailed { get; init; }
    public required string SignInRequired { get; init; }
    public required string SignInInProgress { get; init; }
    public required string SignInTimeout { get; init; }
    public required string SyncRunning { get; init; }
    /// <summary>
    /// This is a composite format string with two placeholders, {0} and {1}, in the same order in
    /// all four languages. For example, string.Format(For("en").SyncDoneFormat, 3, 5) gives "Synced
    /// ↑3 ↓5".
    /// </summary>
    public required string SyncDoneFormat { get; init; }
    public required string SyncError { get; init; }
    public required string SyncNotConfigured { get; init; }
    /// <summary>
    /// These are the sync texts for the paid-plan case. SyncCheckoutOpening and SyncCheckoutFailed
    /// tell the user whether the subscription page could be opened in the browser.
    /// </summary>
    public required string SyncPaymentRequired { get; init; }
    public required string SyncCheckoutOpening { get; init; }
    public required string SyncCheckoutFailed { get; init; }
    /// <summary>
    /// These are the billing-portal texts shown from the Manage subscription menu item, including
    /// the case where no active subscription exists.
    /// </summary>
    public required string BillingPortalOpening { get; init; }
    public required string BillingPortalFailed { get; init; }
    public required string BillingNoSubscription { get; init; }
    /// <summary>
    /// FilesNotFound says the path was copied when none of the original files exist, and
    /// FilesSomeMissing covers a partial miss.
    /// </summary>
    public required string FilesNotFound { get; init; }
    public required string FilesSomeMissing { get; init; }
    public required string ImageDownloading { get; init; }
    public required string UpdateNone { get; init; }
    public required string UpdateError { get; init; }
    public required string UpdateNotConfigured { get; init; }
    public required string UpdateNotInstalled { get; init; }
    /// <summary>
    /// This takes a single {0} placeholder for the version shown to the user. A value V gives
    /// "Version V is available. Update and restart now?" in English.
    /// </summary>
    public required string UpdateFoundFormat { get; init; }
    /// <summary>
    /// This is also a one-placeholder format string; the Korean text wraps {0} in a particle
    /// suffix, so the placeholder must stay directly before it.
    /// </summary>
    public required string UpdateDownloadingFormat { get; init; }
    /// <summary>
    /// SeqMenu labels the sequential-paste submenu. The three Mode texts name its choices: normal,
    /// copy order (FIFO) and reverse order (FILO).
    /// </summary>
    public required string SeqMenu { get; init; }
    public required string ModeNormal { get; init; }
    public required string ModeFifo { get; init; }
    public required string ModeFilo { get; init; }
    /// <summary>
    /// AppName has the same value in all four tables; only the surrounding texts change with
    /// language.
    /// </summary>
    public required string AppName { get; init; }
    /// <summary>
    /// The English value starts with its own space, while the Japanese, Chinese and Korean values
    /// begin directly with a parenthesis. Appended straight onto another string, each therefore
    /// reads correctly without an added separator.
    /// </summary>
    public required string PausedSuffix { get; init; }

    /// <summary>
    /// Labels from here on belong to the settings window rather than the tray menu.
    /// </summary>
    public required string SettingsTitle { get; init; }
    public required string MaxHistory { get; init; }
    /// <summary>
    /// TriggerWindow and LongPress label fields whose values are in milliseconds, as each text
    /// states with its "(ms)" suffix.
    /// </summary>
    public required string TriggerWindow { get; init; }
    public required string LongPress { get; init; }
    public required string Language { get; init; }
    /// <summary>
    /// LangAuto labels the language choice that follows the operating system instead of a fixed
    /// code.
    /// </summary>
    public required string LangAuto { get; init; }
    public required string Appearance { get; init; }
    public required string AppearanceOpaque { get; init; }
    public required string AppearanceAcrylic { get; init; }
    /// <summary>
    /// RestartNote tells the user that language and appearance changes take effect only after a
    /// restart.
    /// </summary>
    public required string RestartNote { get; init; }
    public required string ExcludedApps { get; init; }
    /// <summary>
    /// This hint asks for a comma-separated list of process names for the excluded-apps field.
    /// </summary>
    public required string ExcludedAppsHint { get; init; }
    public required string Autostart { get; init; }
    public required string Save { get; init; }
    public required string Cancel { get; init; }
    /// <summary>
    /// ValidationMessage asks for positive integers, matching the numeric fields labelled above
    /// (MaxHistory, TriggerWindow, LongPress).
    /// </summary>
    public required string ValidationMessage { get; init; }

    /// <summary>
    /// The match is exact and case-sensitive against three codes. "en", "zh-Hant" and "ko" each
    /// pick their table, and anything else falls to Japanese: "ja", "EN", "zh-TW", an empty string
    /// or null. A null input reaches the discard arm without throwing. The result is the shared
    /// static instance, so For("ko") returns the same object on every call.
    /// </summary>
    public static UiStrings For(string lang) => lang switch
    {
        "en" => En,
        "zh-Hant" => ZhHant,
        "ko" => Ko,
        _ => Ja,
    };

    /// <summary>
    /// This Japanese table is both the "ja" choice and the fallback for every unmatched code. It
    /// must therefore stay complete on its own.
    /// </summary>
    private static readonly UiStrings Ja = new()
    {
        TrayPause = "一時停止",
        TrayAutostart = "ログイン時に起動",
        TraySettings = "設定…",
        TrayHelp = "ヘルプ…",
        TrayCheckUpdates = "更新を確認…",
        TraySyncNow = "今すぐ同期",
        TraySignIn = "サインイン…",
        TraySignOut = "サインアウト",
        TrayManageSubscription = "サブスクリプションを管理…",
        TrayExit = "終了",
        SignedIn = "サインインしました。",
        SignedOut = "サインアウトしました。",
        SignInFailed = "サインインに失敗しました。",
        SignInRequired = "同期するには先にサインインしてください。",
        SignInInProgress = "サインインを処理中です。ブラウザで完了してください。",
        SignInTimeout = "サインインがタイムアウトしました。ブラウザで完了しなかったようです。",
        SyncRunning = "同期しています…",
        SyncDoneFormat = "同期完了 ↑{0} ↓{1}",
        SyncError = "同期に失敗しました。",
        SyncNotConfigured = "同期アカウントが未設定です（設定を確認）。",
        SyncPaymentRequired = "同期は有料プランが必要です。",
        SyncCheckoutOpening = "有料プランの登録ページをブラウザで開きます…",
        SyncCheckoutFailed = "登録ページを開けませんでした。",
        BillingPortalOpening = "サブスクリプション管理ページをブラウザで開きます…",
        BillingPortalFailed = "管理ページを開けませんでした。",
        BillingNoSubscription = "有効なサブスクリプションがありません。",
        FilesNotFound = "元ファイルが見つかりません。パスをコピーしました。",
        FilesSomeMissing = "一部の元ファイルが見つかりませんでした。",
        ImageDownloading = "画像を取得しています…",
        UpdateNone = "最新版です。",
        UpdateError = "更新の確認に失敗しました。",
        UpdateNotConfigured = "更新フィードが未設定です。",
        UpdateNotInstalled = "インストール版でのみ更新できます（開発実行中）。",
        UpdateFoundFormat = "新しいバージョン {0} があります。今すぐ更新して再起動しますか？",
        UpdateDownloadingFormat = "バージョン {0} をダウンロードしています…",
        SeqMenu = "連続貼り付け",
        ModeNormal = "通常",
        ModeFifo = "FIFO（コピー順）",
        ModeFilo = "FILO（逆順）",
        AppName = "Clipborder",
        PausedSuffix = "（一時停止中）",
        SettingsTitle = "Clipborder 設定",
        MaxHistory = "履歴の最大保持件数",
        TriggerWindow = "Ctrl×2 の間隔上限 (ms)",
        LongPress = "長押しとみなす上限 (ms)",
        Language = "言語",
        LangAuto = "自動 (OS)",
        Appearance = "外観",
        AppearanceOpaque = "不透明",
        AppearanceAcrylic = "半透明 (実験)",
        RestartNote = "※ 言語・外観の変更は再起動で反映されます",
        ExcludedApps = "取得しないアプリ",
        ExcludedAppsHint = "プロセス名をカンマ区切りで（例: 1Password, KeePassXC）",
        Autostart = "ログイン時に起動する",
        Save = "保存",
        Cancel = "キャンセル",
        ValidationMessage = "数値は正の整数で入力してください。",
    };

    /// <summary>
    /// This English table is chosen only by the exact code "en".
    /// </summary>
    private static readonly UiStrings En = new()
    {
        TrayPause = "Pause",
        TrayAutostart = "Launch at login",
        TraySettings = "Settings…",
        TrayHelp = "Help…",
        TrayCheckUpdates = "Check for updates…",
        TraySyncNow = "Sync now",
        TraySignIn = "Sign in…",
        TraySignOut = "Sign out",
        TrayManageSubscription = "Manage subscription…",
        TrayExit = "Exit",
        SignedIn = "Signed in.",
        SignedOut = "Signed out.",
        SignInFailed = "Sign-in failed.",
        SignInRequired = "Please sign in before syncing.",
        SignInInProgress = "Sign-in is already in progress. Please finish it in your browser.",
        SignInTimeout = "Sign-in timed out. It looks like it was not completed in the browser.",
        SyncRunning = "Syncing…",
        SyncDoneFormat = "Synced ↑{0} ↓{1}",
        SyncError = "Sync failed.",
        SyncNotConfigured = "No sync account configured (check Settings).",
        SyncPaymentRequired = "Sync requires a paid plan.",
        SyncCheckoutOpening = "Opening the subscription page in your browser…",
        SyncCheckoutFailed = "Could not open the subscription page.",
        BillingPortalOpening = "Opening the subscription management page in your browser…",
        BillingPortalFailed = "Could not open the management page.",
        BillingNoSubscription = "No active subscription.",
        FilesNotFound = "Original file(s) not found. Copied the path instead.",
        FilesSomeMissing = "Some original files were not found.",
        ImageDownloading = "Downloading image…",
        UpdateNone = "You are up to date.",
        UpdateError = "Failed to check for updates.",
        UpdateNotConfigured = "No update feed configured.",
        UpdateNotInstalled = "Updates apply to installed builds only (running from dev).",
        UpdateFoundFormat = "Version {0} is available. Update and restart now?",
        UpdateDownloadingFormat = "Downloading version {0}…",
        SeqMenu = "Sequential paste",
        ModeNormal = "Normal",
        ModeFifo = "FIFO (copy order)",
        ModeFilo = "FILO (reverse)",
        AppName = "Clipborder",
        PausedSuffix = " (paused)",
        SettingsTitle = "Clipborder Settings",
        MaxHistory = "Max history items",
        TriggerWindow = "Ctrl×2 interval limit (ms)",
        LongPress = "Long-press threshold (ms)",
        Language = "Language",
        LangAuto = "Auto (OS)",
        Appearance = "Appearance",
        AppearanceOpaque = "Opaque",
        AppearanceAcrylic = "Translucent (experimental)",
        RestartNote = "* Language / appearance changes apply after restart",
        ExcludedApps = "Excluded apps",
        ExcludedAppsHint = "Process names, comma-separated (e.g. 1Password, KeePassXC)",
        Autostart = "Launch at login",
        Save = "Save",
        Cancel = "Cancel",
        ValidationMessage = "Please enter positive integers.",
    };

    /// <summary>
    /// This Traditional Chinese table is chosen only by the exact code "zh-Hant"; other Chinese
    /// codes fall back to the Japanese table.
    /// </summary>
    private static readonly UiStrings ZhHant = new()
    {
        TrayPause = "暫停",
        TrayAutostart = "登入時啟動",
        TraySettings = "設定…",
        TrayHelp = "說明…",
        TrayCheckUpdates = "檢查更新…",
        TraySyncNow = "立即同步",
        TraySignIn = "登入…",
        TraySignOut = "登出",
        TrayManageSubscription = "管理訂閱…",
        TrayExit = "結束",
        SignedIn = "已登入。",
        SignedOut = "已登出。",
        SignInFailed = "登入失敗。",
        SignInRequired = "請先登入再同步。",
        SignInInProgress = "登入處理中，請在瀏覽器中完成。",
        SignInTimeout = "登入逾時。似乎未在瀏覽器中完成。",
        SyncRunning = "同步中…",
        SyncDoneFormat = "同步完成 ↑{0} ↓{1}",
        SyncError = "同步失敗。",
        SyncNotConfigured = "尚未設定同步帳號（請檢查設定）。",
        SyncPaymentRequired = "同步需要付費方案。",
        SyncCheckoutOpening = "正在瀏覽器中開啟訂閱頁面…",
        SyncCheckoutFailed = "無法開啟訂閱頁面。",
        BillingPortalOpening = "正在瀏覽器中開啟訂閱管理頁面…",
        BillingPortalFailed = "無法開啟管理頁面。",
        BillingNoSubscription = "沒有有效的訂閱。",
        FilesNotFound = "找不到原始檔案，已改為複製路徑。",
        FilesSomeMissing = "部分原始檔案找不到。",
        ImageDownloading = "正在下載圖片…",
        UpdateNone = "已是最新版本。",
        UpdateError = "檢查更新失敗。",
        UpdateNotConfigured = "尚未設定更新來源。",
        UpdateNotInstalled = "僅安裝版可更新（目前為開發執行）。",
        UpdateFoundFormat = "有新版本 {0}。要立即更新並重新啟動嗎？",
        UpdateDownloadingFormat = "正在下載版本 {0}…",
        SeqMenu = "連續貼上",
        ModeNormal = "一般",
        ModeFifo = "FIFO（複製順序）",
        ModeFilo = "FILO（反向）",
        AppName = "Clipborder",
        PausedSuffix = "（已暫停）",
        SettingsTitle = "Clipborder 設定",
        MaxHistory = "歷史最大保留數",
        TriggerWindow = "Ctrl×2 間隔上限 (ms)",
        LongPress = "長按判定上限 (ms)",
        Language = "語言",
        LangAuto = "自動 (OS)",
        Appearance = "外觀",
        AppearanceOpaque = "不透明",
        AppearanceAcrylic = "半透明 (實驗)",
        RestartNote = "※ 語言・外觀變更於重新啟動後生效",
        ExcludedApps = "不擷取的應用程式",
        ExcludedAppsHint = "以逗號分隔程序名稱（例: 1Password, KeePassXC）",
        Autostart = "登入時啟動",
        Save = "儲存",
        Cancel = "取消",
        ValidationMessage = "請輸入正整數。",
    };

    /// <summary>
    /// This Korean table is chosen only by the exact code "ko". Its format strings keep the same
    /// placeholders as the other three tables.
    /// </summary>
    private static readonly UiStrings Ko = new()
    {
        TrayPause = "일시정지",
        TrayAutostart = "로그인 시 시작",
        TraySettings = "설정…",
        TrayHelp = "도움말…",
        TrayCheckUpdates = "업데이트 확인…",
        TraySyncNow = "지금 동기화",
        TraySignIn = "로그인…",
        TraySignOut = "로그아웃",
        TrayManageSubscription = "구독 관리…",
        TrayExit = "종료",
        SignedIn = "로그인했습니다.",
        SignedOut = "로그아웃했습니다.",
        SignInFailed = "로그인에 실패했습니다.",
        SignInRequired = "동기화하려면 먼저 로그인하세요.",
        SignInInProgress = "로그인을 처리 중입니다. 브라우저에서 완료하세요.",
        SignInTimeout = "로그인이 시간 초과되었습니다. 브라우저에서 완료되지 않은 것 같습니다.",
        SyncRunning = "동기화 중…",
        SyncDoneFormat = "동기화 완료 ↑{0} ↓{1}",
        SyncError = "동기화에 실패했습니다.",
        SyncNotConfigured = "동기화 계정이 설정되지 않았습니다(설정 확인).",
        SyncPaymentRequired = "동기화에는 유료 플랜이 필요합니다.",
        SyncCheckoutOpening = "유료 플랜 등록 페이지를 브라우저에서 엽니다…",
        SyncCheckoutFailed = "등록 페이지를 열 수 없습니다.",
        BillingPortalOpening = "구독 관리 페이지를 브라우저에서 엽니다…",
        BillingPortalFailed = "관리 페이지를 열 수 없습니다.",
        BillingNoSubscription = "활성 구독이 없습니다.",
        FilesNotFound = "원본 파일을 찾을 수 없어 경로를 복사했습니다.",
        FilesSomeMissing = "일부 원본 파일을 찾을 수 없습니다.",
        ImageDownloading = "이미지를 가져오는 중…",
        UpdateNone = "최신 버전입니다.",
        UpdateError = "업데이트 확인에 실패했습니다.",
        UpdateNotConfigured = "업데이트 피드가 설정되지 않았습니다.",
        UpdateNotInstalled = "설치 버전에서만 업데이트할 수 있습니다(개발 실행 중).",
        UpdateFoundFormat = "새 버전 {0}이(가) 있습니다. 지금 업데이트하고 다시 시작할까요?",
        UpdateDownloadingFormat = "버전 {0}을(를) 다운로드하는 중…",
        SeqMenu = "연속 붙여넣기",
        ModeNormal = "일반",
        ModeFifo = "FIFO(복사 순서)",
        ModeFilo = "FILO(역순)",
        AppName = "Clipborder",
        PausedSuffix = "(일시정지 중)",
        SettingsTitle = "Clipborder 설정",
        MaxHistory = "기록 최대 보관 수",
        TriggerWindow = "Ctrl×2 간격 상한 (ms)",
        LongPress = "길게 누름 판정 상한 (ms)",
        Language = "언어",
        LangAuto = "자동 (OS)",
        Appearance = "모양",
        AppearanceOpaque = "불투명",
        AppearanceAcrylic = "반투명 (실험)",
        RestartNote = "※ 언어・모양 변경은 재시작 후 적용됩니다",
        ExcludedApps = "수집하지 않을 앱",
        ExcludedAppsHint = "프로세스 이름을 쉼표로 구분(예: 1Password, KeePassXC)",
        Autostart = "로그인 시 시작",
        Save = "저장",
        Cancel = "취소",
        ValidationMessage = "양의 정수를 입력하세요.",
    };
}
