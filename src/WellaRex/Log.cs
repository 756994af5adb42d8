/*
 * Writes entries to the Windows event log under one source name. The constructor makes sure the
 * source exists. Any failure there, or in a later write, leaves bEventLog false, so every later
 * bLog call returns false without trying to write.
 */
using System.Diagnostics;

namespace WellaRex {
   #region Log

   //=== Log
   internal class Log {
      #region --- 宣言
      //+++ インスタンス変数

      internal bool bEventLog;   // イベント・ログに記載可能か
      private string sSource;    // ログに記載する、ソース名

      #endregion --- 宣言

      #region --- 初期化
      //+++ 初期設定

      //=== ログの設定
      internal Log(string sEventSource, string sLogName = "Application")
      {
         sSource = sEventSource;      // 記載するソース名
         try {
            // Checking or creating an event source can throw, for example without administrator
            // rights. Any exception skips the next assignments and leaves bEventLog false.
            if (!EventLog.SourceExists(sSource)) {
               EventLog.CreateEventSource(sSource, sLogName);
            }
            bEventLog = true;
         }
         catch {
            // ログが出来ない場合は、ログを放棄
         }
      }

      #endregion --- 初期化

      #region --- ログ
      //+++ ログを記載する

      //=== ログの記載
      internal bool bLog(string sMessage)
      {
         // Returns false at once when logging is off.
         if (!bEventLog) {
            return false;
         }
         bool result = false;
         try {
            // A single failed write sets bEventLog to false, which disables logging for the rest
            // of this object's life.
            EventLog.WriteEntry(sSource, sMessage);
            result = true;
         }
         catch {
            // 無効化
            bEventLog = false;
         }
         return result;
      }

      #endregion --- ログ
   }
   #endregion Log
}
