namespace WellaRex {

    /// <summary>
    /// 時系列データ
    /// </summary>
    internal class CNetData {
        /// <summary>受信データ</summary>
        internal long Recieve;
        /// <summary>送信データ</summary>
        internal long Send;
    }
}
