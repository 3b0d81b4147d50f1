/*
 * Shows an animated speech balloon with an illustration when the keyboard uses certain keytop
 * color settings. Change_DeviceStatus lays out the illustration and balloon, loads one of three
 * message tables into per-category collections, renders the balloon background and starts a
 * background polling thread. That thread wakes every loopInterval milliseconds. When the timer
 * pair dispTicks and dispDelay expires, it posts UpdateMessage to the UI dispatcher, which picks a
 * message by date, month, typing count, hour or shuffled random order and hands it to DispIllust;
 * on each pass it also posts NextText so the text is typed out one character at a time. The public
 * hide, pause and keep methods only move the shared timer, and the click and hit-test methods stop
 * polling or hide the balloon when an opaque pixel is hit.
 */
using SelviRen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;


namespace VELMEVIK
{
    /// <summary>
    /// CustomIllustSpeechBalloon.xaml の相互作用ロジック
    /// </summary>
    public partial class CustomIllustSpeechBalloon : UserControl
    {
        /// <summary>
        /// Loop condition of the polling thread. End_SpeechPolling clears it, and the thread then
        /// exits at the end of its current sleep.
        /// </summary>
        private bool enableSpeechPolling = false;

        /// <summary>
        /// Null means no polling thread is running; Start_SpeechPolling creates one only in that
        /// state.
        /// </summary>
        private Thread SpeechPollingThread = null;

        /// <summary>
        /// Flat index of the next message in sequential mode, or -1 when messages are chosen by
        /// category instead. Because it is static, every instance of the control shares it.
        /// </summary>
        private static int nextMessage = -1;
        /// <summary>
        /// Position in the category rotation run by UpdateMessage: 0 is date or month, 1 is typing
        /// count, 2 is hour, and 3 to 5 are random, after which it wraps to 0.
        /// </summary>
        private int loopIndex = 0;

        /// <summary>
        /// Timer start in DateTime ticks. A pass of the polling thread acts once DateTime.Now.Ticks
        /// minus this value reaches dispDelay.
        /// </summary>
        private long dispTicks = 0;
        /// <summary>
        /// Timer length in 100-nanosecond ticks, so 10,000,000 is one second. long.MaxValue
        /// (MESSAGE_NEXT_999) means the timer never expires.
        /// </summary>
        private long dispDelay = 1 * 10000000;
        /// <summary>
        /// Shuffled order of the Random entries; null, or a cursor that has reached the end, makes
        /// UpdateMessage reshuffle.
        /// </summary>
        private int[] randomIndexArray = null;
        /// <summary>
        /// Cursor into randomIndexArray; -1 forces a reshuffle.
        /// </summary>
        private int randomIndex = -1;
        /// <summary>
        /// Delay between the end of one message and the start of the next; zero lets the following
        /// pass start a new message.
        /// </summary>
        private long MESSAGE_NEXT_00 = 0;
        /// <summary>
        /// One second, used after a device change so the first message appears shortly after setup.
        /// </summary>
        private long MESSAGE_NEXT_01 = 1 * 10000000;
        /// <summary>
        /// Display time of a message. ReadProfile replaces the 10-second default with the
        /// DisplayTime setting converted to ticks.
        /// </summary>
        private long MESSAGE_NEXT_10 = 10 * 10000000;
        /// <summary>
        /// Parks the timer: no elapsed tick count can reach long.MaxValue, and Append_Delay tests
        /// for it before adding, so the sum never overflows.
        /// </summary>
        private const long MESSAGE_NEXT_999 = long.MaxValue;

        //設定ファイルからの読込項目
        private int loopInterval = 65;
        /// <summary>
        /// Zero-based start index for sequential mode, read as MessageIndex minus one, so a
        /// MessageIndex of 0 gives -1 and leaves sequential mode off.
        /// </summary>
        private int startMessage = -1;
        private string basePath = "";

        /// <summary>
        /// Layout strings hold "x,y,width,height" and are split by toPosition. The Rect string
        /// places the illustration and the Speech string places the balloon; only x, y and width
        /// take effect, because Change_DeviceStatus derives heights from fixed ratios.
        /// </summary>
        private string LaplusRect = "-38,128,684,0";
        private string LaplusSpeech = "358,0,378,0";
        /// <summary>
        /// Font size of the balloon text for this table; ReadProfile falls back to the same value
        /// when the setting does not parse as a number.
        /// </summary>
        private double LaplusFontSize = 25;

        private string SisiroRect = "-66,106,724,0";
        private string SisiroSpeech = "358,-2,378,0";
        private double SisiroFontSize = 25;

        private string TororoRect = "40,82,512,0";
        private string TororoSpeech = "400,55,288,0";
        private double TororFontSize = 18;

        /// <summary>
        /// Gates all work in the polling thread. Change_DeviceStatus sets it only when one of the
        /// three keytop colors matched; pausing, disabling and End_SpeechPolling clear it.
        /// </summary>
        private bool EnableIllust = false;
        /// <summary>
        /// Phase flag of the polling thread: false means the next expiry shows a new message, true
        /// means a message is showing and the next expiry ends it.
        /// </summary>
        private bool HideNext = false;
        /// <summary>
        /// Set from MessageSwitchMode; when true, NextMessage can cut the current message short.
        /// </summary>
        private bool nextSwitch = false;
        /// <summary>
        /// Message categories. The order matters: dispItems is indexed by these values, sequential
        /// mode walks them in this order, and MAX sizes the array.
        /// </summary>
        private enum Type : int
        {
            Random,     //ランダム
            Hour,       //時間
            Month,      //月
            Date,       //日
            Typing,     //タイプ数
            MAX
        }

        /// <summary>
        /// Illustration variant of a message; DispIllust maps each value to a face overlay file, or
        /// to none.
        /// </summary>
        private enum ISB : int
        {
            Egao,
            Eshi,
            KiraKira,
            Mabataki,
            Odoroki,
            Hoshi,
            Nagami,
            Base,
            Kiri,
            Nikoniko,
            Wink
        }

        /// <summary>
        /// One message of a table. Info depends on Type: "HH-HH" hours with the end excluded,
        /// "MM-MM" months with both ends included, "MM/DD" for a date, a stroke count for Typing,
        /// and nothing for Random.
        /// </summary>
        private class SpeechBalloonItem
        {
            public Type Type;
            public ISB Illust;
            public string Info;
            public string Speech;
        }

        /// <summary>
        /// Message table used for the CollaboCSB keytop color. Within a category the first matching
        /// entry wins. The Typing entries must stay in ascending order because UpdateMessage scans
        /// them from the end.
        /// </summary>
        private List<SpeechBalloonItem> ItemsSB = new List<SpeechBalloonItem>() {
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Egao, Speech="ららーいおん♪"},
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Nagami, Speech="おつかれさまー！"},
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Hoshi, Speech="OBRARIXの打ち心地いいよね！"},
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Eshi, Speech="APCを変えると入力される位置が\n変わるんだよ！\n0.1mmにするとちょっと触れただけで入力されちゃうから気を付けてね！"},
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Nagami, Speech="Dynamic Mode 使ってる？"},
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Egao, Speech="OBRARIXの設定変えてみた？\n気分転換に設定を変えてみるの\nおすすめだよ～"},
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Egao, Speech="さわやかな今日"},
            
            new SpeechBalloonItem {Type=Type.Hour, Illust=ISB.Egao, Info="05-10", Speech="おはよう！今日も頑張ろうね！"},
            new SpeechBalloonItem {Type=Type.Hour, Illust=ISB.Nagami, Info="10-15", Speech="お昼ご飯何食べよう～\nもう食べた？"},
            new SpeechBalloonItem {Type=Type.Hour, Illust=ISB.Egao, Info="15-17", Speech="今日はいいことあった？"},
            new SpeechBalloonItem {Type=Type.Hour, Illust=ISB.Nagami, Info="17-22", Speech="今日も１日お疲れさま～\nリラックスしてゲームしたり配信見たりして楽しんでね！"},
            new SpeechBalloonItem {Type=Type.Hour, Illust=ISB.Egao, Info="22-05", Speech="夜更かししすぎないようにね！\nちゃんと睡眠とるんだぞ～"},
            
            new SpeechBalloonItem {Type=Type.Month, Illust=ISB.Egao, Info="03-05", Speech="春はぼたんの季節～"},
            new SpeechBalloonItem {Type=Type.Month, Illust=ISB.Nagami, Info="06-08", Speech="最近暑いね～\u3000\nライオンでも堪える暑さだよ～"},
            new SpeechBalloonItem {Type=Type.Month, Illust=ISB.Nagami, Info="09-11", Speech="秋といえば食欲の秋だよね\n食べ過ぎないように注意しないと"},
            new SpeechBalloonItem {Type=Type.Month, Illust=ISB.Eshi, Info="12-02", Speech="最近寒くなってきたね\n体冷やさないようにね"},

            new SpeechBalloonItem {Type=Type.Date, Illust=ISB.Egao, Info="01/01", Speech="新年あけましておめでとう！今年も\n素敵な１年になりますように！"},
            new SpeechBalloonItem {Type=Type.Date, Illust=ISB.Odoroki, Info="04/01", Speech="そういえば今日エイプリルフールなの忘れてた！"},
            new SpeechBalloonItem {Type=Type.Date, Illust=ISB.Eshi, Info="07/07", Speech="今日は七夕！\nみんなの願いが叶いますように！"},
            new SpeechBalloonItem {Type=Type.Date, Illust=ISB.Hoshi, Info="10/31", Speech="ハッピーハロウィン！お菓子くれなきゃいたずらしちゃうぞ～"},
            new SpeechBalloonItem {Type=Type.Date, Illust=ISB.Nagami, Info="12/25", Speech="ららーいおん♪ららーいおん♪\nメリークリスマス～"},
            new SpeechBalloonItem {Type=Type.Date, Illust=ISB.Hoshi, Info="09/08", Speech="誕生日なう！"},


            new SpeechBalloonItem {Type=Type.Typing, Illust=ISB.Eshi, Info="5000", Speech="5,000回打ったよ！少し休憩した\nほうがいいんじゃない？"},
            new SpeechBalloonItem {Type=Type.Typing, Illust=ISB.Nagami, Info="10000", Speech="１日10,000回以上タイピングする\n人は、かなりすごいみたいだよ～"},
            new SpeechBalloonItem {Type=Type.Typing, Illust=ISB.Egao, Info="15000", Speech="今日はお仕事？頑張ってえらい！"},
            new SpeechBalloonItem {Type=Type.Typing, Illust=ISB.Odoroki, Info="20000", Speech="たくさんタイピングしたね\n無理しないでね！"},
            new SpeechBalloonItem {Type=Type.Typing, Illust=ISB.Hoshi, Info="25000", Speech="今日はめちゃめちゃ頑張ったね！\nすごいね！"},
        };

        /// <summary>
        /// Table for CollaboCLD, with the same category layout and ordering rules as ItemsSB.
        /// </summary>
        private List<SpeechBalloonItem> ItemsLD = new List<SpeechBalloonItem>() {
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Egao, Speech="いちっちスッキ"},
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Mabataki, Speech="このちきゅーをしちゅーにおさめるぞ"},
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Odoroki, Speech="角と態度はデケぇから！"},
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.KiraKira, Speech="OBRARIXの打ち心地どう？\nよくない～？"},
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Eshi, Speech="APCを変えると入力される位置が\n変わるぞ！\n0.1mmにするとちょっと触れただけで入力されるから気を付けるんだぞ！"},
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Mabataki, Speech="Dynamic Mode 使ってるか？"},
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Egao, Speech="OBRARIXの設定変えてみた？\n気分転換に設定を変えてみるのも\nいいぞ！"},

            new SpeechBalloonItem {Type=Type.Hour, Illust=ISB.Egao, Info="05-10", Speech="おはよう！今日も頑張るぞ！"},
            new SpeechBalloonItem {Type=Type.Hour, Illust=ISB.Mabataki, Info="10-15", Speech="お腹すいたな！何食べる？"},
            new SpeechBalloonItem {Type=Type.Hour, Illust=ISB.Egao, Info="15-17", Speech="今日はいいことあったか？"},
            new SpeechBalloonItem {Type=Type.Hour, Illust=ISB.Mabataki, Info="17-22", Speech="諸君！今日もご苦労であった！\nリラックスして過ごすんだぞ！"},
            new SpeechBalloonItem {Type=Type.Hour, Illust=ISB.Egao, Info="22-05", Speech="ついつい夜遅くまで起きちゃうよな\nでもほどほどにするんだぞ"},

            new SpeechBalloonItem {Type=Type.Month, Illust=ISB.Mabataki, Info="03-05", Speech="最近はめっちゃ暖かくて春を感じるな"},
            new SpeechBalloonItem {Type=Type.Month, Illust=ISB.Eshi, Info="06-08", Speech="夏はプールで浮き輪が１番！\n泳げないわけじゃないからな！"},
            new SpeechBalloonItem {Type=Type.Month, Illust=ISB.Mabataki, Info="09-11", Speech="紅葉と吾輩とカラス！"},
            new SpeechBalloonItem {Type=Type.Month, Illust=ISB.Eshi, Info="12-02", Speech="冬はこたつが最強だよな！"},

            new SpeechBalloonItem {Type=Type.Date, Illust=ISB.Egao, Info="01/01", Speech="新年あけましておめでとう！今年も\n素敵な１年になりますように！"},
            new SpeechBalloonItem {Type=Type.Date, Illust=ISB.Odoroki, Info="04/01", Speech="毎日嘘ついてるんでエイプリルフールとかありません！"},
            new SpeechBalloonItem {Type=Type.Date, Illust=ISB.Eshi, Info="07/07", Speech="今日は七夕！\nみんなの願いが叶うといいな！"},
            new SpeechBalloonItem {Type=Type.Date, Illust=ISB.KiraKira, Info="10/31", Speech="貴様らが持っているそのお菓子、\n全部よこさないといたずらどころでは\nすまないぞ！"},
            new SpeechBalloonItem {Type=Type.Date, Illust=ISB.Mabataki, Info="12/25", Speech="諸君！メリークリスマスだ！！"},
            new SpeechBalloonItem {Type=Type.Date, Illust=ISB.KiraKira, Info="05/25", Speech="今日は吾輩の誕生日！\nみんな祝ってください！"},

            new SpeechBalloonItem {Type=Type.Typing, Illust=ISB.Eshi, Info="5000", Speech="5,000回打ったよ！少し休憩した\nほうがいいんじゃない？"},
            new SpeechBalloonItem {Type=Type.Typing, Illust=ISB.Mabataki, Info="10000", Speech="１日10,000回以上タイピングする\n人は、かなりすごいらしいぞ！"},
            new SpeechBalloonItem {Type=Type.Typing, Illust=ISB.Egao, Info="15000", Speech="今日はお仕事なのか？\n頑張ってえらいな！"},
            new SpeechBalloonItem {Type=Type.Typing, Illust=ISB.Odoroki, Info="20000", Speech="たくさんタイピングしたな\n無理するんじゃないぞ！"},
            new SpeechBalloonItem {Type=Type.Typing, Illust=ISB.KiraKira, Info="25000", Speech="タイピング量すごいな！\n吾輩の秘書にならないか？"},
        };
        /// <summary>
        /// Table for CollaboCNT, with the same layout rules. Its entries use only Base, Kiri,
        /// Nikoniko and Wink; DispIllust resolves the last three by enum name and Base to no
        /// overlay.
        /// </summary>
        private List<SpeechBalloonItem> ItemsNT = new List<SpeechBalloonItem>() {
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Base, Speech="こんとろろ～！"},
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Base, Speech="おつとろろ～！"},
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Nikoniko, Speech="OBRARIXのしっとりした打ち心地が好き！"},
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Wink, Speech="APCはWASDキーを浅めにするのがおすすめかもです！"},
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Nikoniko, Speech="APCの「Dynamic Mode」もなかなかいいかんじ！"},
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Wink, Speech="OBRARIXまずはライティングからいじるのがおすすめ！"},
            new SpeechBalloonItem {Type=Type.Random, Illust=ISB.Kiri, Speech="猫麦とろろは「こしあん派」かもです！"},

            new SpeechBalloonItem {Type=Type.Hour, Illust=ISB.Base, Info="05-10", Speech="おはとろろ！今日もげんきにがんばろう！"},
            new SpeechBalloonItem {Type=Type.Hour, Illust=ISB.Nikoniko, Info="10-15", Speech="昼ごはんの時間かもです！ぽよん！"},
            new SpeechBalloonItem {Type=Type.Hour, Illust=ISB.Base, Info="15-17", Speech="おつとろろ！今日はいいことあったかな？"},
            new SpeechBalloonItem {Type=Type.Hour, Illust=ISB.Kiri, Info="17-22", Speech="晩ごはんの時間かもです！終わったらゲーム！"},
            new SpeechBalloonItem {Type=Type.Hour, Illust=ISB.Wink, Info="22-05", Speech="シャワー食べてアイス浴びたら配信かもです！"},

            new SpeechBalloonItem {Type=Type.Month, Illust=ISB.Base, Info="03-05", Speech="暖かくなってきたかもです！クシャミが止まらにゃい！"},
            new SpeechBalloonItem {Type=Type.Month, Illust=ISB.Kiri, Info="06-08", Speech="暑くなってきたかもです！み～んみんみんみんみん！"},
            new SpeechBalloonItem {Type=Type.Month, Illust=ISB.Nikoniko, Info="09-11", Speech="涼しくなってきたかもです！美味しいの食べたいにゃ！"},
            new SpeechBalloonItem {Type=Type.Month, Illust=ISB.Wink, Info="12-02", Speech="寒くなってきたかもです！風邪に気を付けて過ごしてね！"},

            new SpeechBalloonItem {Type=Type.Date, Illust=ISB.Base, Info="01/01", Speech="あけましておめでとうございます！かもです！"},
            new SpeechBalloonItem {Type=Type.Date, Illust=ISB.Kiri, Info="04/01", Speech="エイプリルフールかもです！ハムスターじゃないのだ！"},
            new SpeechBalloonItem {Type=Type.Date, Illust=ISB.Nikoniko, Info="07/07", Speech="七夕かもです！ゲームがじょうずになりますように！"},
            new SpeechBalloonItem {Type=Type.Date, Illust=ISB.Kiri, Info="10/31", Speech="ハッピーハロウィンかもです！トリック・オア・トローロ！"},
            new SpeechBalloonItem {Type=Type.Date, Illust=ISB.Base, Info="12/25", Speech="メリークリスマスかもです！サンタさんはまだかな？"},
            new SpeechBalloonItem {Type=Type.Date, Illust=ISB.Wink, Info="10/06", Speech="猫麦とろろのお誕生日かもです！いつもありがとう！"},

            new SpeechBalloonItem {Type=Type.Typing, Illust=ISB.Kiri, Info="5000", Speech="今日は5,000回以上キーを打ってるってウワサ！(ｶﾀｶﾀｶﾀｶﾀｶﾀｶﾀ)"},
            new SpeechBalloonItem {Type=Type.Typing, Illust=ISB.Nikoniko, Info="10000", Speech="今日は10,000回以上キーを打ってるってウワサ！お飲みものタイム行ってみよ～！"},
            new SpeechBalloonItem {Type=Type.Typing, Illust=ISB.Wink, Info="15000", Speech="今日は15,000回以上キーを打ってるってウワサ！疲れる前に休憩するかもです！"},
            new SpeechBalloonItem {Type=Type.Typing, Illust=ISB.Nikoniko, Info="20000", Speech="今日は20,000回以上キーを打ってるってウワサ！チョコをちょこっと食べてみよ～！"},
            new SpeechBalloonItem {Type=Type.Typing, Illust=ISB.Base, Info="25000", Speech="今日は25,000回以上キーを打ってるってウワサ！ゲームのやりすぎはキケンかもです！"},
        };

        /// <summary>
        /// Active messages grouped by category. The elements stay null until the first
        /// Change_DeviceStatus creates them, and InitItems and UpdateMessage rely on that having
        /// happened.
        /// </summary>
        private ObservableCollection<SpeechBalloonItems>[] dispItems = new ObservableCollection<SpeechBalloonItems>[(int)Type.MAX];

        /// <summary>
        /// Resource prefix of the active illustration set, such as "Collabo/CollaboNT/tororo_". An
        /// empty string tells the polling thread that no table is loaded.
        /// </summary>
        private string dispPath = "";

        /// <summary>
        /// Per-category copy of a message; the category is implied by the dispItems slot it sits
        /// in.
        /// </summary>
        private class SpeechBalloonItems
        {
            public ISB Illust;
            public string Info;
            public string Speech;
        }

        /// <summary>
        /// Stroke count from the KeyStroke setting, added to the heat-map total before the Typing
        /// thresholds are compared.
        /// </summary>
        private int keyStroke = 0;

        /// <summary>
        /// Total number of entries across all categories; it bounds nextMessage and makes it wrap.
        /// </summary>
        private int maxMessageEntry = 0;
        /// <summary>
        /// Characters of the current message not yet typed out. NextText moves them one at a time
        /// into txtMessage, and the polling thread keeps posting NextText while this is non-empty.
        /// </summary>
        private string bkupText = "";

        public CustomIllustSpeechBalloon()
        {
            InitializeComponent();

            //メッセージ板・イラスト不可視
            gridIllustSB.Visibility = Visibility.Collapsed;

            txtCopyright.Visibility = Visibility.Collapsed;

            // Settings are read only here, so later changes to the ini file take effect only in a
            // new instance.
            ReadProfile();
        }

        /// <summary>
        /// Reads the SpeechBalloon section of TELVENIA.ini in the application directory. Missing keys
        /// fall back to the defaults given here, and font sizes that fail to parse fall back to
        /// their constants.
        /// </summary>
        private void ReadProfile()
        {
            string path = System.AppDomain.CurrentDomain.BaseDirectory + "TELVENIA.ini";
            string strbufD = "";

            // DisplayTime is in seconds; for example, the default 10 becomes 100,000,000 ticks.
            MESSAGE_NEXT_10 = Win32Api.GetPrivateProfileInt("SpeechBalloon", "DisplayTime", 10, path) * 10000000;
            // MessageSpeed is the sleep of the polling thread in milliseconds, which is also the
            // delay between typed characters.
            loopInterval = (int)Win32Api.GetPrivateProfileInt("SpeechBalloon", "MessageSpeed", 65, path);

            //タイマ間隔は最小で１ミリ秒
            loopInterval = Math.Max(1, loopInterval);

            // Any nonzero MessageSwitchMode enables early switching through NextMessage.
            nextSwitch = 0 != Win32Api.GetPrivateProfileInt("SpeechBalloon", "MessageSwitchMode", 0, path);

            // The setting is one-based: 1 starts sequential mode at the first entry, and the
            // default 0 becomes -1, which keeps it off.
            startMessage = (int)Win32Api.GetPrivateProfileInt("SpeechBalloon", "MessageIndex", 0, path) - 1;
            keyStroke = (int)Win32Api.GetPrivateProfileInt("SpeechBalloon", "KeyStroke", 0, path);

            Win32Api.GetPrivateProfileString("SpeechBalloon", "LaplusRect", "-38,128,684,0", ref LaplusRect, 128, path);
            Win32Api.GetPrivateProfileString("SpeechBalloon", "LaplusSpeech", "358,0,378,0", ref LaplusSpeech, 128, path);
            // strbufD is reused for all three font sizes; each call overwrites it before it is
            // parsed.
            Win32Api.GetPrivateProfileString("SpeechBalloon", "LaplusFontSize", "25.0", ref strbufD, 64, path);
            if (!double.TryParse(strbufD, out LaplusFontSize))
            {
                LaplusFontSize = 25.0;
            }

            Win32Api.GetPrivateProfileString("SpeechBalloon", "SisiroRect", "-66,106,724,0", ref SisiroRect, 128, path);
            Win32Api.GetPrivateProfileString("SpeechBalloon", "SisiroSpeech", "358,-2,378,0", ref SisiroSpeech, 128, path);
            Win32Api.GetPrivateProfileString("SpeechBalloon", "SisiroFontSize", "25.0", ref strbufD, 64, path);
            if (!double.TryParse(strbufD, out SisiroFontSize))
            {
                SisiroFontSize = 25.0;
            }


            Win32Api.GetPrivateProfileString("SpeechBalloon", "TororoRect", "40,82,512,0", ref TororoRect, 128, path);
            Win32Api.GetPrivateProfileString("SpeechBalloon", "TororoSpeech", "400,55,288,0", ref TororoSpeech, 128, path);
            Win32Api.GetPrivateProfileString("SpeechBalloon", "TororFontSize", "18", ref strbufD, 64, path);
            if (!double.TryParse(strbufD, out TororFontSize))
            {
                TororFontSize = 18;
            }
        }

        /// <summary>
        /// Appends the table to the per-category collections, so callers must clear them first, as
        /// Change_DeviceStatus does. It then totals the entries, clamps the sequential start and
        /// loads the base illustration.
        /// </summary>
        private void InitItems(ref List<SpeechBalloonItem> Items, string imagePath)
        {
            dispPath = imagePath;

            foreach (var item in Items)
            {
                dispItems[(int)item.Type].Add(new SpeechBalloonItems
                {
                    Illust = item.Illust,
                    Info = item.Info,
                    Speech = item.Speech
                });
            }

            maxMessageEntry = 0;
            foreach (var dispItem in dispItems)
            {
                maxMessageEntry += dispItem.Count;
            }

            // Clamps into -1..maxMessageEntry-1. For example, with 27 entries a MessageIndex of
            // 100 gives startMessage 99 and nextMessage 26, the last entry.
            nextMessage = Math.Max(-1, Math.Min(startMessage, maxMessageEntry - 1));

            basePath = @"pack://application:,,,/OBRARIX Software;component/Resource/" + imagePath + "base.png";
            BitmapImage bmpBase = new BitmapImage(new Uri(@"pack://application:,,,/OBRARIX Software;component/Resource/" + imagePath + "base.png", UriKind.Absolute));
            // The base image is passed the illustration width that Change_DeviceStatus set just
            // before, so the layout must be applied before this method runs.
            imgIllustBase.Source = LibUtil.OptimalLoadImage(bmpBase, null, (int)imgIllustBase.Width, 0);

        }

        /// <summary>
        /// Starts showing a message. The full text goes into bkupText, the text box height is fixed
        /// from the full text, and the face overlay is swapped.
        /// </summary>
        private void DispIllust(SpeechBalloonItems item)
        {
            // SetText must come before Calc_txtMessage, which measures bkupText.
            SetText(item.Speech);
            Calc_txtMessage();

            string filename;
            // Eshi, Base and unlisted values give no file name, which clears the face layer so
            // only the base illustration shows. Kiri, Nikoniko and Wink use their enum names as
            // file names.
            switch (item.Illust)
            {
                case ISB.Eshi:
                    filename = null;
                    break;
                case ISB.Egao:
                    filename = "Egao";
                    break;
                case ISB.KiraKira:
                    filename = "KiraKira";
                    break;
                case ISB.Mabataki:
                    filename = "Mabataki";
                    break;
                case ISB.Odoroki:
                    filename = "Odoroki";
                    break;
                case ISB.Hoshi:
                    filename = "Hoshi";
                    break;
                // This value maps to the file name "Nagomi", which differs from the enum name, so
                // it is spelled out rather than built with ToString.
                case ISB.Nagami:
                    filename = "Nagomi";
                    break;
                case ISB.Base:
                    filename = null;
                    break;
                case ISB.Kiri:
                case ISB.Nikoniko:
                case ISB.Wink:
                    filename = item.Illust.ToString();
                    break;
                default:
                    filename = null;
                    break;
            }
            // For example, ISB.Wink with dispPath "Collabo/CollaboNT/tororo_" loads
            // "Collabo/CollaboNT/tororo_Wink.png" under the resource root.
            SetFaceImage(filename == null ? null : dispPath + filename + ".png");
        }

        /// <summary>
        /// Body of the polling thread. Each pass reads the shared timer fields without locking and
        /// posts all UI work through the dispatcher. The posted lambdas therefore test the timer
        /// again on the UI thread, where other calls may have moved it in the meantime.
        /// </summary>
        private void UpdateControlThread()
        {
            while (enableSpeechPolling)
            {
                if (EnableIllust)
                {
                    // Application.Current is null during shutdown, and an empty dispPath means no
                    // table has been loaded.
                    if ((DateTime.Now.Ticks - dispTicks >= dispDelay) && (Application.Current != null) && (dispPath != ""))
                    {
                        if (!HideNext)
                        {
                            // Show phase. BeginInvoke queues the work without waiting, so the loop
                            // keeps its pace and End_SpeechPolling can join this thread from the
                            // UI thread.
                            Application.Current.Dispatcher.BeginInvoke(() =>
                            {
                                MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                                if (mainWindow != null)
                                {
                                    // The timer is tested again because it may have moved since
                                    // the post. No message starts while the main window shows its
                                    // dialog mask; the next pass tries again.
                                    if ((DateTime.Now.Ticks - dispTicks >= dispDelay)
                                     && (mainWindow.grid_dialog_mask.Visibility != Visibility.Visible))
                                    {
                                        if (gridSpeech.Visibility == Visibility.Collapsed)
                                        {
                                            gridSpeech.Visibility = Visibility.Visible;
                                        }
                                        if (gridIllustSB.Visibility == Visibility.Collapsed)
                                        {
                                            gridIllustSB.Visibility = Visibility.Visible;
                                        }
                                        // UpdateMessage picks and starts the message. The timer is
                                        // then set to the display time, and HideNext flips so the
                                        // next expiry ends this message.
                                        UpdateMessage();
                                        // NextText also resets dispTicks for every character, so
                                        // the display time in effect counts from the last typed
                                        // character, not from here.
                                        dispTicks = DateTime.Now.Ticks;
                                        dispDelay = MESSAGE_NEXT_10;
                                        HideNext = true;
                                    }
                                }
                            });
                        }
                        else
                        {
                            // Hide phase. With MESSAGE_NEXT_00 at zero the illustration is left
                            // up, and the zero delay set below lets the next pass start a new
                            // message at once.
                            if (MESSAGE_NEXT_00 != 0)
                            {
                                Application.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    if ((DateTime.Now.Ticks - dispTicks >= dispDelay) && (gridIllustSB.Visibility != Visibility.Collapsed))
                                    {
                                        gridIllustSB.Visibility = Visibility.Collapsed;
                                    }
                                });
                            }
                            // These run on the polling thread itself, so the timer is reset right
                            // away rather than when the dispatcher gets to it.
                            dispTicks = DateTime.Now.Ticks;
                            dispDelay = MESSAGE_NEXT_00;
                            HideNext = false;
                        }
                    }

                    //吹き出しを書き出す
                    if ((bkupText != "") && (Application.Current != null) && (dispPath != ""))
                    {
                        Application.Current.Dispatcher.BeginInvoke(() =>
                        {
                            NextText();
                        });
                    }
                }

                // ReadProfile clamps loopInterval to at least 1, so the loop always sleeps between
                // passes.
                Thread.Sleep(loopInterval);
            }
        }

        /// <summary>
        /// Idempotent while a thread exists.
        /// </summary>
        public void Start_SpeechPolling()
        {
            // The flag is set before Start so the loop condition is already true when the thread
            // first tests it.
            if (SpeechPollingThread == null)
            {
                SpeechPollingThread = new Thread(() => { UpdateControlThread(); });
                enableSpeechPolling = true;
                this.SpeechPollingThread.Start();
            }
        }

        /// <summary>
        /// Stops the thread if it runs, then disables and hides the illustration. Join blocks the
        /// caller until the current sleep and pass finish; this cannot deadlock because the thread
        /// only posts to the dispatcher and never waits on it.
        /// </summary>
        public void End_SpeechPolling()
        {
            if (enableSpeechPolling)
            {
                enableSpeechPolling = false;
                this.SpeechPollingThread.Join();
                this.SpeechPollingThread = null;
            }
            // Disabling first keeps any thread from a later Start_SpeechPolling idle until
            // Change_DeviceStatus or Enable_Illust turns the illustration back on.
            EnableIllust = false;
            Hide_Illust();
            // Hide_Illust has just parked the timer, so Keep_IllustSatus(false) on a collapsed
            // illustration replaces it through Append_Delay with MESSAGE_NEXT_10 starting now.
            Keep_IllustSatus(false);

        }


        /// <summary>
        /// Queues text for the typewriter and clears what is shown; characters appear only as
        /// NextText is called.
        /// </summary>
        public void SetText(string strText)
        {
            bkupText = strText;
            txtMessage.Text = "";
        }

        /// <summary>
        /// Moves one character from bkupText to txtMessage. Before adding it, the text is measured
        /// with and without the character; if the character would make the text taller, an explicit
        /// line break goes in first. For example, if "abc" measures 30 units high and "abcd" 60,
        /// the text becomes "abc\nd".
        /// </summary>
        public void NextText()
        {
            if (bkupText != "")
            {
                //次の文字で折り返す場合は改行を入れるか
                if ((txtMessage.Text.Length > 0) && (txtMessage.Text[txtMessage.Text.Length - 1] != '\n'))
                {
                    double ActualHeightTemp = Get_txtMessageHeight(txtMessage.Text);
                    double _ActualHeightTemp = Get_txtMessageHeight(txtMessage.Text + bkupText[0].ToString());
                    if (_ActualHeightTemp > ActualHeightTemp)
                    {
                        txtMessage.Text += "\n";
                    }
                }

                txtMessage.Text += bkupText[0].ToString();
                bkupText = bkupText.Substring(1);

                // Restarting the timer on every character keeps the display time from running out
                // while the message is still being typed.
                dispTicks = DateTime.Now.Ticks;

            }
        }

        /// <summary>
        /// Draws the balloon background image stretched to the given size. Change_DeviceStatus
        /// calls it inside a DrawingVisual and renders the result into a bitmap.
        /// </summary>
        private void Draw_SpeechBalloonImage(DrawingContext dc, double wi, double hi)
        {
            BitmapImage bmp0 = new BitmapImage(new Uri(@"pack://application:,,,/OBRARIX Software;component/Resource/Collabo/SpeechBalloon.png", UriKind.Absolute));
            RenderOptions.SetBitmapScalingMode(bmp0, BitmapScalingMode.HighQuality);

            BitmapSource bmp = LibUtil.OptimalLoadImage(bmp0, null, (int)wi, 0);
            RenderOptions.SetBitmapScalingMode(bmp, BitmapScalingMode.HighQuality);

            dc.DrawImage(bmp, new Rect(0, 0, wi, hi));
        }



        /// <summary>
        /// Rebuilds the control for the current device. It clears all state and message
        /// collections; then, if the device is an enabled KeyboardEntryR3 with one of three keytop
        /// colors, it applies that color's layout and table and enables the illustration. It
        /// renders the balloon when its size changed and starts polling whenever the device is
        /// enabled, even without a match; the thread then idles because EnableIllust stays false.
        /// </summary>
        public void Change_DeviceStatus()
        {
            EnableIllust = false;
            gridIllustSB.Visibility = Visibility.Collapsed;
            txtCopyright.Visibility = Visibility.Collapsed;
            imgIllustBase.Source = null;
            imgIllustFace.Source = null;
            txtMessage.Text = null;
            dispPath = "";

            // The first call creates the collections; later calls clear them so InitItems does not
            // append to old entries.
            for (int n = 0; n < dispItems.Length; n++)
            {
                if (dispItems[n] != null)
                {
                    dispItems[n].Clear();
                }
                else
                {
                    dispItems[n] = new ObservableCollection<SpeechBalloonItems>();
                }
            }
            // Forces a fresh shuffle for the new table.
            randomIndex = -1;
            randomIndexArray = null;

            // Sets the timer to expire one second from now.
            dispTicks = DateTime.Now.Ticks;
            dispDelay = MESSAGE_NEXT_01;

            KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
            if (keyboard != null)
            {
                if (keyboard.IsEnable())
                {
                    if ((keyboard.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCSB) ||
                       (keyboard.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCLD) ||
                       (keyboard.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCNT))
                    {
                        Boolean isCopyMessage = false;

                        double x;
                        double y;
                        double wi;
                        double hi;

                        if (keyboard.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCSB)
                        {
                            isCopyMessage = true;

                            // For the default SisiroRect "-66,106,724,0", the illustration sits at
                            // (-66,106), 724 wide and 724*700/1000 = 506.8 high. The face overlay
                            // takes the same box so it lines up with the base.
                            toPosition(SisiroRect, out x, out y, out wi, out hi);
                            imgIllustBase.Margin = new Thickness(x, y, 0, 0);
                            imgIllustBase.Width = wi;
                            imgIllustBase.Height = wi * 700 / 1000;
                            imgIllustFace.Margin = imgIllustBase.Margin;
                            imgIllustFace.Width = imgIllustBase.Width;
                            imgIllustFace.Height = imgIllustBase.Height;

                            toPosition(SisiroSpeech, out x, out y, out wi, out hi);
                            gridSpeech.Margin = new Thickness(x, y, 0, 0);
                            gridSpeech.Width = wi;
                            // The balloon keeps a height-to-width ratio of 2172:4185; the default
                            // width 378 gives a height of about 196.2.
                            gridSpeech.Height = wi * 2172 / 4185;

                            // The text width is the balloon width less the message grid's left and
                            // right margins.
                            txtMessage.Width = gridSpeech.Width - (griMessage.Margin.Left + griMessage.Margin.Right);
                            txtMessage.FontSize = SisiroFontSize;
                            // InitItems needs the layout above, because it loads the base image at
                            // imgIllustBase.Width.
                            InitItems(ref ItemsSB, @"Collabo/CollaboISB/sisiro_");
                        }
                        else if (keyboard.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCLD)
                        {
                            isCopyMessage = true;

                            toPosition(LaplusRect, out x, out y, out wi, out hi);
                            imgIllustBase.Margin = new Thickness(x, y, 0, 0);
                            imgIllustBase.Width = wi;
                            imgIllustBase.Height = wi * 700 / 1000;
                            imgIllustFace.Margin = imgIllustBase.Margin;
                            imgIllustFace.Width = imgIllustBase.Width;
                            imgIllustFace.Height = imgIllustBase.Height;

                            toPosition(LaplusSpeech, out x, out y, out wi, out hi);
                            gridSpeech.Margin = new Thickness(x, y, 0, 0);
                            gridSpeech.Width = wi;
                            gridSpeech.Height = wi * 2172 / 4185;

                            txtMessage.Width = gridSpeech.Width - (griMessage.Margin.Left + griMessage.Margin.Right);
                            txtMessage.FontSize = LaplusFontSize;
                            InitItems(ref ItemsLD, @"Collabo/CollaboILD/laplus_");
                        }
                        else if (keyboard.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCNT)
                        {
                            toPosition(TororoRect, out x, out y, out wi, out hi);
                            imgIllustBase.Margin = new Thickness(x, y, 0, 0);
                            imgIllustBase.Width = wi;
                            // This illustration set uses a taller ratio, 5500:3300, so the default
                            // width 512 gives a height of about 853.3.
                            imgIllustBase.Height = wi * 5500 / 3300;
                            imgIllustFace.Margin = imgIllustBase.Margin;
                            imgIllustFace.Width = imgIllustBase.Width;
                            imgIllustFace.Height = imgIllustBase.Height;

                            toPosition(TororoSpeech, out x, out y, out wi, out hi);
                            gridSpeech.Margin = new Thickness(x, y, 0, 0);
                            gridSpeech.Width = wi;
                            gridSpeech.Height = wi * 2172 / 4185;

                            txtMessage.Width = gridSpeech.Width - (griMessage.Margin.Left + griMessage.Margin.Right);
                            txtMessage.FontSize = TororFontSize;
                            InitItems(ref ItemsNT, @"Collabo/CollaboNT/tororo_");
                        }

                        
                        //CopyMessageラベル
                        if (isCopyMessage)
                        {
                            txtCopyright.Visibility = Visibility.Visible;
                            txtCopyright.Content = VELMEVIK.Properties.Resources.Copyright_COVER_CORP;
                            // Half-transparent white on the light theme and half-transparent black
                            // otherwise.
                            txtCopyright.Foreground = new SolidColorBrush(AppParam.AppTheme == LibParam.AppTheme.Light ? Color.FromArgb(128, 255, 255, 255) : Color.FromArgb(128, 0, 0, 0));
                        }
                        

                        // Starting at 0 makes the rotation begin with the date and month messages.
                        loopIndex = 0;
                        EnableIllust = true;
                    }

                    // The balloon bitmap is rendered again only when its whole-pixel size differs
                    // from the current source, so repeated device changes with the same layout
                    // reuse it.
                    if ((gridSpeech.Width > 0) && (gridSpeech.Height > 0))
                    {
                        if ((imgMessage.Source == null) ||
                            ((int)imgMessage.Source.Width != (int)gridSpeech.Width) ||
                            ((int)imgMessage.Source.Height != (int)gridSpeech.Height))
                        {
                            // Posted to the dispatcher, so the bitmap is built after this method
                            // returns, using the sizes in effect at that time.
                            Application.Current.Dispatcher.BeginInvoke(() =>
                            {
                                DrawingVisual drawingVisual = new DrawingVisual();
                                using (DrawingContext dc = drawingVisual.RenderOpen())
                                {
                                    Draw_SpeechBalloonImage(dc, gridSpeech.Width, gridSpeech.Height);
                                }
                                // At 96 DPI one pixel equals one device-independent unit, so the
                                // bitmap matches gridSpeech. Pbgra32 keeps the alpha that the hit
                                // tests read.
                                var renderedBitmap = new RenderTargetBitmap((int)Math.Round(gridSpeech.Width), (int)Math.Round(gridSpeech.Height), 96d, 96d, PixelFormats.Pbgra32);
                                renderedBitmap.Clear();
                                renderedBitmap.Render(drawingVisual);
                                imgMessage.Source = renderedBitmap;
                            });
                        }
                    }
                    //画面更新監視スタート
                    Start_SpeechPolling();
                }
            }
        }

        /// <summary>
        /// Needs at least four comma-separated fields, or the indexing throws; extra fields are
        /// ignored.
        /// </summary>
        void toPosition(string str, out double x, out double y, out double w, out double h)
        {
            string[] buf = str.Split(new char[] { ',' });
            x = LibUtil.DoubleParse(buf[0]);
            y = LibUtil.DoubleParse(buf[1]);
            w = LibUtil.DoubleParse(buf[2]);
            h = LibUtil.DoubleParse(buf[3]);
        }


        /// <summary>
        /// Picks and shows one message. In sequential mode it shows the entry at nextMessage and
        /// advances. Otherwise it runs the category rotation in loopIndex, where a category with no
        /// match passes straight on to the next one in the same call.
        /// </summary>
        public void UpdateMessage()
        {
            KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;

            if (keyboard != null)
            {

                if (keyboard.IsEnable())
                {
                    // Sequential mode walks the categories in Type order as one flat list. With
                    // seven Random and five Hour entries, index 9 is the third Hour entry.
                    if (nextMessage != -1)
                    {
                        bool IsFound = false;

                        int index = 0;
                        foreach (var dispItem in dispItems)
                        {
                            for (int n = 0; n < dispItem.Count; n++)
                            {
                                if (index++ ==nextMessage)
                                {
                                    IsFound = true;
                                    DispIllust(dispItem[n]);
                                    break;
                                }
                            }
                            if (IsFound)
                            {
                                break;
                            }
                        }

                        // Wraps to 0 after the last entry. In this mode the category rotation does
                        // not run.
                        nextMessage = ((nextMessage < maxMessageEntry - 1) ? nextMessage + 1 : 0);
                        return;
                    }


                    // Step 0: a date entry matching today's month and day wins; otherwise the
                    // first month range containing the current month wins. If neither matches,
                    // loopIndex moves on to the typing step.
                    if (loopIndex == 0)
                    {
                        int n;

                        int mm = DateTime.Now.Month;
                        int dd = DateTime.Now.Day;

                        //記念日
                        for (n = 0; n < dispItems[(int)Type.Date].Count; n++)
                        {

                            // Date Info is split on '/' and must hold two integers, month then
                            // day.
                            string[] da = dispItems[(int)Type.Date][n].Info.Split(new char[] { '/' });
                            int m = int.Parse(da[0]);
                            int d = int.Parse(da[1]);

                            if ((mm == m) && (dd == d))
                            {
                                DispIllust(dispItems[(int)Type.Date][n]);
                                break;
                            }
                        }


                        //月情報
                        if (n == dispItems[(int)Type.Date].Count)
                        {

                            for (n = 0; n < dispItems[(int)Type.Month].Count; n++)
                            {
                                string[] da = dispItems[(int)Type.Month][n].Info.Split(new char[] { '-' });
                                int m0 = int.Parse(da[0]);
                                int m1 = int.Parse(da[1]);

                                //月跨ぎがあるかを見る
                                if (m0 <= m1)
                                {
                                    if (!((m0 <= mm) && (mm <= m1)))
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    LibUtil.Swap<int>(ref m0, ref m1);
                                    if (!((1 <= mm && mm <= m0) || ((m1 <= mm) && (mm <= 12))))
                                    {
                                        continue;
                                    }
                                }
                                // Reached only on a match, which leaves n at the matching entry.
                                break;
                            }
                            if (n < dispItems[(int)Type.Month].Count)
                            {
                                DispIllust(dispItems[(int)Type.Month][n]);
                            }
                            else
                            {
                                loopIndex++;
                            }
                        }
                    }

                    // Step 1: sums heat-map counts for a fixed set of key indexes that depends on
                    // the keytop color, adds the KeyStroke setting, and shows the highest
                    // threshold reached.
                    if (loopIndex == 1)
                    {
                        uint keyTotalStroke = 0;

                        if (keyboard.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCNT)
                        {
                            uint key0;
                            keyboard.R3_GetKeyHeatMap(50, out key0);

                            uint key1;
                            keyboard.R3_GetKeyHeatMap(37, out key1);

                            uint key2;
                            keyboard.R3_GetKeyHeatMap(51, out key2);

                            uint key3;
                            keyboard.R3_GetKeyHeatMap(34, out key3);

                            keyTotalStroke = key0 + key1 + key2 + key3;
                        }
                        else
                        {
                            uint key0;
                            keyboard.R3_GetKeyHeatMap(31, out key0);

                            uint key1;
                            keyboard.R3_GetKeyHeatMap(19, out key1);

                            uint key2;
                            keyboard.R3_GetKeyHeatMap(49, out key2);
                            
                            uint key3;
                            keyboard.R3_GetKeyHeatMap(25, out key3);
                            
                            if (keyboard.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCSB)
                            {
                                // CollaboCSB sums three of the four counts read above, and
                                // CollaboCLD sums a different three.
                                keyTotalStroke = key0 + key1 + key2;
                            }
                            else if (keyboard.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCLD)
                            {
                                keyTotalStroke = key1 + key3 + key0;
                            }
                        }

                        keyTotalStroke += (uint)this.keyStroke;

                        // Scanning from the last entry picks the highest threshold reached: a
                        // total of 12,000 skips 25,000, 20,000 and 15,000 and shows the 10,000
                        // entry. Below the lowest threshold, n reaches 0 and loopIndex moves on to
                        // the hour step.
                        for (int n = dispItems[(int)Type.Typing].Count - 1; n >= 0; n--)
                        {
                            // Info is parsed as uint here, so each Typing entry's Info must be a
                            // plain non-negative number.
                            if (keyTotalStroke >= uint.Parse(dispItems[(int)Type.Typing][n].Info))
                            {
                                DispIllust(dispItems[(int)Type.Typing][n]);
                                break;
                            }
                            if (n == 0)
                            {
                                loopIndex++;
                            }
                        }
                    }


                    // Step 2: shows the first entry whose hour range contains the current hour;
                    // the start hour counts and the end hour does not.
                    if (loopIndex == 2)
                    {
                        int n;
                        int hh = DateTime.Now.Hour;

                        for (n = 0; n < dispItems[(int)Type.Hour].Count; n++)
                        {
                            string[] da = dispItems[(int)Type.Hour][n].Info.Split(new char[] { '-' });
                            int h0 = int.Parse(da[0]);
                            int h1 = int.Parse(da[1]);

                            //時間跨ぎがあるかを見る
                            if (h0 <= h1)
                            {
                                // For "10-15", hours 10 to 14 match, and 15 belongs to "15-17".
                                if (!((h0 <= hh) && (hh < h1)))
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                // A range past midnight such as "22-05" swaps to 5 and 22 and
                                // matches hours 0 to 4 and 22 to 23.
                                LibUtil.Swap<int>(ref h0, ref h1);
                                if (!((0 <= hh && hh < h0) || ((h1 <= hh) && (hh <= 23))))
                                {
                                    continue;
                                }
                            }
                            break;
                        }
                        if (n < dispItems[(int)Type.Hour].Count)
                        {
                            DispIllust(dispItems[(int)Type.Hour][n]);
                        }
                        else
                        {
                            loopIndex++;
                        }

                    }

                    // Steps 3 to 5 each show one random entry, taken from a shuffle, so no entry
                    // repeats until all have been shown.
                    if (loopIndex >= 3)
                    {
                        if (randomIndex == -1 || randomIndexArray == null || randomIndex == randomIndexArray.LongLength)
                        {
                            // Remembers the last entry of the old shuffle; the new shuffle is
                            // redrawn until it starts with a different entry, so no message shows
                            // twice in a row across the boundary.
                            int lastValue = (randomIndexArray != null && randomIndexArray.Length > 0) ? randomIndexArray[randomIndexArray.Length - 1] : -1;
                            do
                            {
                                // Ordering by fresh GUIDs gives a random permutation of
                                // 0..Count-1.
                                randomIndexArray = Enumerable.Range(0, dispItems[(int)Type.Random].Count).OrderBy(_ => Guid.NewGuid()).ToArray();
                            } while (randomIndexArray[0] == lastValue);
                            randomIndex = 0;
                        }

                        if ((randomIndexArray != null) && (randomIndexArray.Length > 0))
                        {
                            int indexRandom = randomIndexArray[randomIndex++];
                            DispIllust(dispItems[(int)Type.Random][indexRandom]);
                        }
                        else
                        {
                            loopIndex = 0;
                        }
                    }

                    // A step that displayed a message leaves loopIndex unchanged, so this moves to
                    // the next step, and after 5 it wraps to 0. For example, a match at step 0
                    // makes the next call start at step 1.
                    loopIndex = (loopIndex + 1) % 6;
                }
            }
        }

        /// <summary>
        /// Turns the illustration on or off. Turning it off hides the balloon and parks the timer,
        /// overriding the 10-second delay Hide_SpeechBallon sets; turning it on gives a full
        /// display time from now.
        /// </summary>
        public void Enable_Illust(bool enableIllust)
        {
            EnableIllust = enableIllust;
            if (!enableIllust)
            {
                Hide_SpeechBallon();

                dispTicks = DateTime.Now.Ticks;
                dispDelay = MESSAGE_NEXT_999;
            }
            else
            {
                dispTicks = DateTime.Now.Ticks;
                dispDelay = MESSAGE_NEXT_10;
            }
        }

        /// <summary>
        /// Handles the timer like Enable_Illust, but leaves the balloon visible when pausing.
        /// </summary>
        public void Pause_SpeechBallon(bool enableIllust)
        {
            EnableIllust = enableIllust;
            if (!enableIllust)
            {
                dispTicks = DateTime.Now.Ticks;
                dispDelay = MESSAGE_NEXT_999;
            }
            else
            {
                dispTicks = DateTime.Now.Ticks;
                dispDelay = MESSAGE_NEXT_10;
            }

        }


        /// <summary>
        /// Combines a requested delay with the time left on the current timer, keeps whichever is
        /// longer, and restarts it from now. Example: a 10-second timer started 4 seconds ago has 6
        /// left; a request of 1 second keeps 6, and a request of 10 seconds gives 10.
        /// </summary>
        void Append_Delay(long append_Delay)
        {

            // A parking request overrides everything.
            if (append_Delay == MESSAGE_NEXT_999)
            {
                dispTicks = DateTime.Now.Ticks;
                dispDelay = MESSAGE_NEXT_999;
                return;
            }

            // A parked timer has no remaining time to keep, and adding long.MaxValue to dispTicks
            // below would overflow, so the request simply replaces it.
            if (dispDelay == MESSAGE_NEXT_999)
            {
                dispTicks = DateTime.Now.Ticks;
                dispDelay = append_Delay;
                return;
            }

            long tick1 = dispTicks + dispDelay;
            long tick2 = DateTime.Now.Ticks;
            // An expired timer has no time left, so passd is clamped to zero rather than going
            // negative.
            long passd = Math.Max(0, tick1 - tick2);
            dispDelay = Math.Max(append_Delay, passd);
            dispTicks = DateTime.Now.Ticks;

        }


        /// <summary>
        /// Collapses the illustration and parks the timer, so the polling thread does nothing until
        /// some call sets a new delay.
        /// </summary>
        public void Hide_Illust()
        {
            if (gridIllustSB.Visibility == Visibility.Visible)
            {
                gridIllustSB.Visibility = Visibility.Collapsed;
            }
            dispTicks = DateTime.Now.Ticks;
            dispDelay = MESSAGE_NEXT_999;
        }

        /// <summary>
        /// Collapses only the balloon and gives the timer a full display time from now; the next
        /// show phase makes the balloon visible again.
        /// </summary>
        public void Hide_SpeechBallon()
        {
            if (gridSpeech.Visibility == Visibility.Visible)
            {
                gridSpeech.Visibility = Visibility.Collapsed;
            }
            dispTicks = DateTime.Now.Ticks;
            dispDelay = MESSAGE_NEXT_10;
        }


        /// <summary>
        /// Restarts the display time from now without changing visibility.
        /// </summary>
        public void ExtendHide_Illust()
        {
            dispTicks = DateTime.Now.Ticks;
            dispDelay = MESSAGE_NEXT_10;
        }



        /// <summary>
        /// Parks the timer when sw is true; otherwise it requests a display time through
        /// Append_Delay. The result is the same whether the illustration is visible or collapsed,
        /// and any other visibility leaves the timer unchanged.
        /// </summary>
        public void Keep_IllustSatus(bool sw)
        {
            if (gridIllustSB.Visibility == Visibility.Collapsed)
            {
                if (sw)
                {
                    Append_Delay(MESSAGE_NEXT_999);
                }
                else
                {
                    Append_Delay(MESSAGE_NEXT_10);
                }
            }
            else if (gridIllustSB.Visibility == Visibility.Visible)
            {
                if (sw)
                {
                    Append_Delay(MESSAGE_NEXT_999);
                }
                else
                {
                    Append_Delay(MESSAGE_NEXT_10);
                }
            }
        }

        /// <summary>
        /// Like Keep_IllustSatus, except that a collapsed illustration always gets a display time
        /// and only a visible one can be parked by sw.
        /// </summary>
        public void Reserve_IllustSatus(bool sw)
        {
            if (gridIllustSB.Visibility == Visibility.Collapsed)
            {
                if (sw)
                {
                    Append_Delay(MESSAGE_NEXT_10);
                }
                else
                {
                    Append_Delay(MESSAGE_NEXT_10);
                }
            }
            else if (gridIllustSB.Visibility == Visibility.Visible)
            {
                if (sw)
                {
                    Append_Delay(MESSAGE_NEXT_999);
                }
                else
                {
                    Append_Delay(MESSAGE_NEXT_10);
                }
            }
        }

        /// <summary>
        /// Loads the face overlay from a path under the resource root, or clears it for null. It is
        /// sized by imgIllustBase.Width so it lines up with the base.
        /// </summary>
        public void SetFaceImage(String strFace)
        {
            BitmapImage bmp1 = (strFace == null ? null : new BitmapImage(new Uri(@"pack://application:,,,/OBRARIX Software;component/Resource/" + strFace, UriKind.Absolute)));
            imgIllustFace.Source = (bmp1 == null ? null : LibUtil.OptimalLoadImage(bmp1, null, (int)imgIllustBase.Width, 0));

        }

        /// <summary>
        /// Measures the wrapped height of text in the font of txtMessage, wrapping at the balloon
        /// width less twice the message grid's left margin.
        /// </summary>
        private double Get_txtMessageHeight(string text)
        {
            return new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(txtMessage.FontFamily, txtMessage.FontStyle, txtMessage.FontWeight, txtMessage.FontStretch),
                txtMessage.FontSize,
                Brushes.Black)
            {
                Trimming = TextTrimming.None,
                MaxTextWidth = gridSpeech.Width - griMessage.Margin.Left * 2
            }.Height;
        }

        /// <summary>
        /// Fixes the text box height from the whole pending message so the box does not grow while
        /// typing; call it after SetText.
        /// </summary>
        private void Calc_txtMessage()
        {
            txtMessage.Height = Get_txtMessageHeight(bkupText);
        }

        //端の丸みの処理
        private bool isExistPiexl(BitmapSource bitmap, Point point, Image image)
        {
            // Tells whether the bitmap pixel under a point is at least half opaque.
            bool ret = false;

            // Scales from element coordinates to bitmap pixels: a point at X 100 on an image shown
            // 342 units wide with a 684-pixel bitmap reads pixel column 200.
            int x = (int)(point.X * bitmap.PixelWidth / image.ActualWidth);
            int y = (int)(point.Y * bitmap.PixelHeight / image.ActualHeight);

            // Points outside the bitmap count as transparent.
            if ((0 <= x) && (x<bitmap.PixelWidth) && (0 <= y) && (y < bitmap.PixelHeight))
            {
                //画素データ
                FormatConvertedBitmap bitmaptemp = new FormatConvertedBitmap(new CroppedBitmap(bitmap, new Int32Rect(x,y,1,1)), System.Windows.Media.PixelFormats.Bgra32, null, 0.0);
                //画素データ格納用の配列
                //Int32の場合はint[]、BGR系の時はbyte[]
                byte[] pixels = new byte[4];
                //画素データを取得
                bitmaptemp.CopyPixels(pixels, 4, 0);

                // The Bgra32 bytes come in blue, green, red, alpha order.
                var color = System.Windows.Media.Color.FromArgb(pixels[3], pixels[2], pixels[1], pixels[0]);

                // An alpha of 128 or more counts as a hit, so clicks on transparent corners pass
                // through.
                ret = (color.A >= 128) ? true : false;
            }
            return ret;
        }

        /// <summary>
        /// Speechイメージがクリック
        /// </summary>
        private void imgSpeechBallon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking an opaque part of the balloon hides it; only a rendered balloon bitmap is
            // tested.
            Image image = sender as Image;
            if (image != null)
            {
                RenderTargetBitmap bitmap = image.Source as RenderTargetBitmap;
                if (bitmap != null)
                {
                    if (isExistPiexl(bitmap, e.GetPosition(image), image))
                    {
                        Hide_SpeechBallon();
                    }
                }
            }
        }


        /// <summary>
        /// Illustイメージがクリック
        /// </summary>
        private void imgIllust_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking an opaque part of the illustration stops polling and hides the illustration
            // through End_SpeechPolling.
            Image image = sender as Image;
            if (image != null)
            {
                BitmapImage bitmap = image.Source as BitmapImage;
                if (bitmap != null)
                {
                    if (isExistPiexl(bitmap, e.GetPosition(image), image))
                    {
                        End_SpeechPolling();
                    }
                }
            }
        }

        /// <summary>
        /// Lets a caller route a click. An opaque illustration pixel stops polling; otherwise an
        /// opaque balloon pixel hides the balloon. It returns true when either acted, and both
        /// tests need the control and the illustration grid to be visible.
        /// </summary>
        public bool hitTest(MouseButtonEventArgs e)
        {
            if ((this.Visibility == Visibility.Visible) && (gridIllustSB.Visibility == Visibility.Visible))
            {
                var p = e.GetPosition(imgIllustBase);
                // The bounds test comes first, so points outside the image are rejected without
                // reading pixels.
                if ((0 <= p.X) && (p.X < imgIllustBase.ActualWidth) &&
                    (0 <= p.Y) && (p.Y < imgIllustBase.ActualHeight))
                {
                    Image image = imgIllustBase;
                    if (image != null)
                    {
                        BitmapSource bitmap = image.Source as BitmapSource;
                        if (bitmap != null)
                        {
                            if (isExistPiexl(bitmap, e.GetPosition(image), image))
                            {
                                End_SpeechPolling();
                                return true;
                            }
                        }
                    }
                }

                if (gridSpeech.Visibility == Visibility.Visible)
                {
                    var p2 = e.GetPosition(imgMessage);
                    if ((0 <= p2.X) && (p2.X < imgMessage.ActualWidth) &&
                        (0 <= p2.Y) && (p2.Y < imgMessage.ActualHeight))
                    {
                        Image image = imgMessage;
                        if (image != null)
                        {
                            BitmapSource bitmap = image.Source as BitmapSource;
                            if (bitmap != null)
                            {
                                if (isExistPiexl(bitmap, e.GetPosition(image), image))
                                {
                                    Hide_SpeechBallon();
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reports the same hits as hitTest but takes no action. It accepts only a BitmapImage for
        /// the illustration and a RenderTargetBitmap for the balloon.
        /// </summary>
        public bool hitTest2(MouseEventArgs e)
        {
            if ((this.Visibility == Visibility.Visible) && (gridIllustSB.Visibility == Visibility.Visible))
            {
                var p = e.GetPosition(imgIllustBase);
                if ((0 <= p.X) && (p.X < imgIllustBase.ActualWidth) &&
                    (0 <= p.Y) && (p.Y < imgIllustBase.ActualHeight))
                {
                    Image image = imgIllustBase;
                    if (image != null)
                    {
                        BitmapImage bitmap = image.Source as BitmapImage;
                        if (bitmap != null)
                        {
                            if (isExistPiexl(bitmap, e.GetPosition(image), image))
                            {
                                return true;
                            }
                        }
                    }
                }

                if (gridSpeech.Visibility == Visibility.Visible)
                {
                    var p2 = e.GetPosition(imgMessage);
                    if ((0 <= p2.X) && (p2.X < imgMessage.ActualWidth) &&
                        (0 <= p2.Y) && (p2.Y < imgMessage.ActualHeight))
                    {
                        Image image = imgMessage;
                        if (image != null)
                        {
                            RenderTargetBitmap bitmap = image.Source as RenderTargetBitmap;
                            if (bitmap != null)
                            {
                                if (isExistPiexl(bitmap, e.GetPosition(image), image))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// When switch mode is on and the illustration is showing, it shrinks the timer to 100
        /// ticks (10 microseconds), so the polling thread treats the current phase as over on its
        /// next pass. It returns false in every case.
        /// </summary>
        public bool NextMessage()
        {
            if (nextSwitch && (this.Visibility == Visibility.Visible) && (gridIllustSB.Visibility == Visibility.Visible))
            {
                dispTicks = DateTime.Now.Ticks;
                dispDelay = 100;

            }
            return false;
        }
    }
}
