/*
 * A static holder for the assembly's descriptive constants and process-wide runtime facts.
 * Initialize must run before BuildDate, Process, DevEnv, Administrator or Elevated are read; until
 * then they keep their default values. Mutex, OsBuild and OsUbr are not assigned in this class.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using Library;
using Microsoft.Win32;

namespace WellaRex {
   internal static class CMy {
      internal const string Title                = "確認後シャットダウン";
      internal const string Description          = "シャットダウンして良いかを確認後実行します。";

      internal const string Configuration        = "Release";
      internal const bool   Debug                = false;
      internal const string Company              = "Sample Works";
      internal const string Product              = "WellaRex";
      internal const string MyName               = Product;
      internal const string Copyright            = "Copyright 2008-2025 Example Author";
      internal const string Trademark            = "";
      internal const string Culture              = "";

      internal const string Guid                 = "d55fac9e-f323-4186-9f62-9a2f25666b3d";
      internal const string Version              = "4.6.0.0";
      internal const string FileVersion          = "4.6.0.0";

      internal static DateTime BuildDate {
         get;
         private set;
      }

      internal static Process Process {
         get;
         private set;
      }

      internal static int OsBuild;
      internal static int OsUbr;

      internal static void Initialize() {
         BuildDate = Util.dtBuildDateTime(null);

         Process = Process.GetCurrentProcess();

         // DevEnv is true when a folder named after Product exists under "VS Projects" in the
         // user's Documents folder.
         DevEnv = Directory.Exists(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "VS Projects"), Product));

         Administrator = Principal.IsAdministrator();
         // Elevated requires administrator membership and a full elevation token. An administrator
         // running with a limited token gets Administrator true and Elevated false.
         Elevated = Administrator && Principal.GetTokenElevationType() == NativeMethods.TOKEN_ELEVATION_TYPE.TokenElevationTypeFull;
      }

      internal static System.Threading.Mutex Mutex;

      internal static bool DevEnv;

      internal static bool Administrator;
      internal static bool Elevated;
   }
}
