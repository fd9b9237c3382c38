/*
 * Shared helpers and types for a sensor tool: a grid combo cell that turns typed text into one of
 * its element items by numeric id, a builder for parameter command frames, a decoder from a status
 * byte into flags, and the enums, interfaces and delegates other code shares. CmdParam.Collect
 * takes an EParam code, so EParam values travel as the parameter byte of each frame.
 * Util.GetSensorStatus is the only code here that fills SensorStatus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Utils
{
    /// <summary>
    /// Combo cell whose items are cast to TElement and matched by their Id when text is parsed back
    /// into a value.
    /// </summary>
    class TXCell : DataGridViewComboBoxCell
    {
        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            // Mono's combo editor starts with nothing chosen; the cell's element is chosen in it, so
            // an edit that ends before a pick commits the element the cell already held.
            if (DataGridView.EditingControl is ComboBox box) box.SelectedItem = GetValue(rowIndex);
        }

        /// <summary>
        /// A string result is either the matching item or null; any other formatted value goes to
        /// the base parser.
        /// </summary>
        public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
        {
            string s = formattedValue as string;
            if (s != null)
            {
                try
                {
                    // The first character is dropped and every non-digit run is removed, so "A1-2"
                    // becomes "12" and matches an item with Id 12. An empty string makes Substring
                    // throw, and text with no digits or too many makes uint.Parse throw.
                    uint id = uint.Parse(Regex.Replace(s.Substring(1, s.Length - 1), @"[^0-9]+", ""));

                    foreach (var x in this.Items)
                    {
                        // An item that is not a TElement throws InvalidCastException here, which
                        // the catch below turns into null.
                        if (((TElement)x).Id == id)
                        {
                            return x;
                        }
                    }
                }
                catch (Exception)
                {
                    // Every failure inside the try, whether a bad length, no digits, uint overflow
                    // or a bad cast, yields null and does not reach the base parser.
                    return null;
                }
            }
            // Reached when the value is not a string, or when the parse worked but no item has
            // that Id.
            return base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, valueTypeConverter);
        }
    }
    public static class CmdParam
    {
        public enum ExType
        {
            READ = 0x00,
            WRITE = 0x01
        };
        /// <summary>
        /// Builds a frame: 55 AA 09, then the parameter, exType and sensorId as bytes, then the
        /// data with each 0x55 doubled, then a 2-byte checksum. sensorId is cut to its low byte.
        /// </summary>
        public static List<byte> Collect(EParam paramType, int sensorId, ExType exType, byte[] bytes)
        {
            // Escaped copy of the data. Each 0x55 byte is written twice so that it cannot be read
            // as the 0x55 that opens a frame.
            List<byte> escaped = new List<byte>(8);
            foreach (byte b in bytes)
            {
                if (b != 0x55)
                {
                    escaped.Add(b);
                }
                else
                {
                    escaped.Add(b);
                    escaped.Add(b);
                }

            }
            // The raw data is appended first so that the checksum below reads the unescaped bytes.
            List<byte> list = new List<byte>(13) { 0x55, 0xAA, 0x09, (byte)paramType, (byte)exType, (byte)sensorId };
            list.AddRange(bytes);
            short checksum = 0;
            // The sum covers indices 3 to 9: the parameter, exType, sensorId and the first four
            // data bytes. Data shorter than four bytes throws, and bytes past the fourth are not
            // summed. With 0x80, WRITE, sensor 2 and data {55 00 00 01}, the sum is
            // 0x80+1+2+0x55+1 = 0xD9.
            for (int i = 3; i < 10; i++)
            {
                checksum += list[i];
            }

            // The raw data is replaced only when some 0x55 was doubled. For the example above the
            // frame becomes 55 AA 09 80 01 02 55 55 00 00 01, followed by the checksum.
            if (escaped.Count != bytes.Length)
            {
                list.RemoveRange(6, bytes.Length);
                list.AddRange(escaped);
            }
            // BitConverter writes the short in machine byte order, which gives D9 00 on
            // little-endian hosts. At most seven bytes are summed, so the short cannot overflow.
            list.AddRange(BitConverter.GetBytes(checksum));
            return list;
        }
    }
    public class Util
    {
        /// <summary>
        /// Bit 0 maps to TouchFlag and so on up to bit 7 for CalibrationErrorFlag. For example,
        /// 0x09 sets only TouchFlag and DetectFlag.
        /// </summary>
        public static SensorStatus GetSensorStatus(byte data)
        {
            return new SensorStatus()
            {
                TouchFlag = ((data & 0x01) != 0),
                PreviousTouchFlag = ((data & 0x02) != 0),
                ProximityFlag = ((data & 0x04) != 0),
                DetectFlag = ((data & 0x08) != 0),
                NegativeTouchFlag = ((data & 0x10) != 0),
                NoiseState = ((data & 0x20) != 0),
                MaxCountErrorFlag = ((data & 0x40) != 0),
                CalibrationErrorFlag = ((data & 0x80) != 0),
            };
        }

    }

    public struct SensorStatus
    {
        public bool TouchFlag;
        public bool PreviousTouchFlag;
        public bool ProximityFlag;
        public bool DetectFlag;
        public bool NegativeTouchFlag;
        public bool NoiseState;
        public bool MaxCountErrorFlag;
        public bool CalibrationErrorFlag;
    }
    /// <summary>
    /// Parameter codes sent as the parameter byte of CmdParam.Collect. Members without a value
    /// count up from the one before, so ProxThreshold 0x80 runs through MaxCountThreshold 0x8E.
    /// </summary>
    public enum EParam
    {
        /// <summary>
        /// 近接閾値
        /// </summary>
        ProxThreshold = 0x80,

        /// <summary>
        /// 誤検出判定閾値
        /// </summary>
        NegativeTouchThreshold,

        /// <summary>
        /// 計測タイムアウト時間
        /// </summary>
        SensorTimeoutThreshold,

        /// <summary>
        /// 近接状態への移行閾値
        /// </summary>
        ProxDbInThreshold,

        /// <summary>
        /// 近接状態からの脱却閾値
        /// </summary>
        ProxDbOutThreshold,

        /// <summary>
        /// タッチ状態への移行閾値
        /// </summary>
        TouchDbInThreshold,

        /// <summary>
        /// タッチ状態からの脱却閾値
        /// </summary>
        TouchDbOutThreshold,

        /// <summary>
        /// 静電容量測定の充電時間
        /// </summary>
        ChargeTime,

        /// <summary>
        /// 測定結果の転送時間
        /// </summary>
        TransferTime,

        /// <summary>
        /// 測定値のフィルタ有効／無効
        /// </summary>
        CountFilterEnable,

        /// <summary>
        /// 測定値フィルタの強度設定
        /// </summary>
        CountFilterBeta,

        /// <summary>
        /// ベースライン値のフィルタ有効／無効
        /// </summary>
        BaselineFilterEnable,

        /// <summary>
        /// ベースライン値フィルタの強度設定
        /// </summary>
        BaselineFilterBeta,

        /// <summary>
        /// 動作中のベースライン値の再計算有効／無効
        /// </summary>
        RuntimeRecalEnable,

        /// <summary>
        /// 静電容量センサタップが飽和する上限値
        /// </summary>
        MaxCountThreshold,

        /// <summary>
        /// 1:強制キャリブレーションを有効にする
        /// 2: エンジンをリセットする。
        /// </summary>
        ForceReCalibration = 0x90,

        /// <summary>
        /// センサタップに設定
        /// </summary>
        OffSet = 0x9D,

        /// <summary>
        /// Sits between OffSet 0x9D and TouchThreshold 0x9F.
        /// </summary>
        CompN = 0x9E,
        
        TouchThreshold= 0x9F,

        /// <summary>
        /// スライダー ホイール 測定値フィルタ有効／無効
        /// </summary>
        SlWhlPositionFilterEnable =0xA0,

        /// <summary>
        /// スライダー ホイールのフィルタの強度設定
        /// </summary>
        SlWhlPositionFilterBeta,

        SlWhlResolution = 0xA2,

        /// <summary>
        /// Takes 0xA3, one past SlWhlResolution.
        /// </summary>
        SlWhlLowerTrim,

        SlWhlUpperTrim = 0xA4,


        /// <summary>
        /// 転送設定
        /// </summary>
        ElementDataTXEnable = 0xB0,

        /// <summary>
        /// Takes 0xB1. The members after it continue in order: ActiveModeScanRate 0xB2,
        /// SleepModeScanRate 0xB3, WakeupInterval 0xB4 and InactivityTimeout 0xB5.
        /// </summary>
        SensorDataTXEnable,


        /// <summary>
        /// 測定レート/転送レート
        /// </summary>
        ActiveModeScanRate,

        SleepModeScanRate,

        /// <summary>
        /// ウェイクアップ時に動作を再開するまでに経過する時間を規定。
        /// </summary>
        WakeupInterval,

        /// <summary>
        /// アクティブモード時に低電力モードに入る前に経過する時間を規定
        /// </summary>
        InactivityTimeout,
    }

    /// <summary>
    /// The first three members take 0, 1 and 2. The Prm_ members share their numbers with the
    /// matching EParam codes, for example 0x80 with ProxThreshold and 0x9F with TouchThreshold.
    /// </summary>
    public enum PacketType
    {
        sensor,
        element,
        trackpad,
        general = 0x10,
        Prm_PROX_THRESH = 0x80,
        Prm_NEG_TOUCH_THRESH = 0x81, //		[命令3] xx :     センサ状態（負の値になるときの閾値）（通常時：000747baf）
        Prm_TIMEOUT = 0x82, //		[命令4] xx :     センサ状態（センサ外部入力で計測を停止にするためのタイムアウト時間）（通常時：022a）
        Prm_PROX_DBIN = 0x83, //		[命令5] xx :     近接値が閾値以上となったか判定する閾値の設定値（通常時：26000）
        Prm_PROX_DBOUT = 0x84, //		[命令6] xx :     近接状態から離れたと判定する閾値の設定（通常時：7000）
        Prm_TOUCH_DBIN = 0x85, //		[命令7] xx :     タッチ状態となる値を判定する閾値の設定（通常時：ab95）
        Prm_TOUCH_DBOUT = 0x86, //		[命令8] xx :     タッチ状態からタッチ状態を開放とする閾値の設定（通常時：7dbc）
        Prm_CHARGETIME = 0x87, //		[命令9] xx :     静電容量検出時のチャージ時間の設定（通常時：0000001e）
        Prm_TRANSFERTIME = 0x88, //		[命令10] xx :     静電容量検出時の転送時間の設定（通常時：0000000e）
        Prm_COUNTFILTEREN = 0x89, //		[命令11] 00 : 静電容量検出時のフィルタを除く設定します。
        Prm_COUNTFILTERBETA = 0x8A, //		[命令12] 00 : 静電容量検出時のフィルタの計数設定値を変更します。
        Prm_BASELINEFILTEREN = 0x8B, //		[命令13] 00 : 静電容量検出時のベースラインフィルタを除く設定します。
        Prm_BASELINEFILTERBETA = 0x8C, //		[命令14] 0001 : 静電容量検出時のベースラインフィルタの再計算有効／無効の設定値を変更します。
        Prm_DRIFTRECALEN = 0x8D, //		[命令15] 00 : タッチ状態でない間のベースライン値の再計算有効／無効の設定値を変更します。
        Prm_BASELINE_SENSOR_PTHALT = 0x8E, //		[命令16] 0004 : SENSORタップの測定ベースラインが1～3を飽和した場合に更新を停止します。
        Prm_BASELINE_ELEMENT_PTHALT = 0x8F, //		[命令17] 0001 : ELEMENTタップの測定ベースラインが1を飽和した場合に更新を停止します。
        Prm_FORCERECAL = 0x90, //		[命令18] 1 : 強制キャリブレーションを有効にして、ベースライン値のキャリブレーションを実行します。
        Prm_TOUCH_THRESH = 0x9f, //		[命令22] 0064 : タッチの検出感度を変更します。

        Prm_SLIDER_FILTEREN = 0xA0,     /* 0146:フィルタ機能の有効/無効設定 値が0で無効、未指定で有効 */
        Prm_SLIDER_FILTERBETA = 0xA1,   /* 0147:フィルタの強度指定 値：2の指数 （通常時：0） */
        Prm_SLIDER_RESOLUTION = 0xA2,   /* 0148:位置分解能指定  値：2の指数 （通常時：0） */
        Prm_SLIDER_LTRIM = 0xA3,              /* 0149:下限切り捨て指定（3つまで）値：タップ数 （通常時：0） */
        Prm_SLIDER_UTRIM = 0xA4,              /* 0150:上限切り捨て指定（3つまで）値：タップ数 （通常時：0） */

        Prm_CTRL_ELEMENTTXEN = 0xB0, //		[命令31] 01 : 全ELEMENTタップ測定値の情報を伝送設定を変更します。
        Prm_CTRL_SENSORTXEN = 0xB1, //		[命令32] 00 : 全SENSORタップの測定値の情報を伝送設定を変更します。
        Prm_CTRL_SCANRATE_ACTIVE = 0xB2, //		[命令33] 0010 : 標準動作モードのとき動作シーケンシャルの開始周期を2000Hz(50μs)に変更
        Prm_CTRL_SCANRATE_SLEEP = 0xB3, //		[命令34] 0001 : 低電力モードのとき動作シーケンシャルの開始周期を1000Hz(1ms)にに変更
        Prm_CTRL_WAKEUPINTERVAL = 0xB4, //		[命令35] 0000064  : ウェイクアップ時に動作を再開するまでに経過する時間を100ｍs に規定します。
        Prm_CTRL_TIMEOUT_ACTIVE = 0xB5, //		[命令36] 00000082 : アクティブモード時に低電力モードに入る前Hostに経過を起動してからの起動時間をDefault:1000m sで規定します。
    }

    /// <summary>
    /// IDLE is 0, the default value of the enum.
    /// </summary>
    public enum MeasureState
    {
        IDLE,
        CAP_SIGNAL,
        CAP_NOISE
    }
    public struct RecordData
    {
        public int signal;
        public int noise;
        public int snr;
    }
    public interface ISensorControl
    {
        TSensorDes GetSensorDes();
    }
    /// <summary>
    /// These three handlers each receive the TSensorDes of the sensor concerned.
    /// </summary>
    public delegate void SensorAddedHandler(TSensorDes sensorDes);
    public delegate void SensorRemovedHandler(TSensorDes sensorDes);
    public delegate void SensorResetHandler(TSensorDes sensorDes);
    public delegate void ChangeMsStateHandler(MeasureState state);
    public interface IRange
    {
        int Position { get; set; }
    }
    /// <summary>
    /// Both members are written with an explicit public modifier, which interfaces accept from C# 8
    /// on.
    /// </summary>
    public interface IForm
    {
        public void ResetCtrls(int num);
        /// <summary>
        /// CapMode here selects SELF or MUTUAL, and RowCnt is passed along as a plain row count.
        /// </summary>
        public void ResetElecComboBox(CapMode mode, int RowCnt);
    }
    public interface IBufReader
    {
		void ParseData(byte[] bytes);
	}
    public enum CapMode
    {
        SELF,
        MUTUAL,
    }
    /// <summary>
    /// Members keep their default numbering, from BUTTON as 0 to PROX as 3.
    /// </summary>
    public enum ESenesorType
    {
        BUTTON,
        SLIDER,
        WHEEL,
        PROX
    }
}
