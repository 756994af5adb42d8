/*
 * Keeps the system and display awake, or lets them sleep again, through SetThreadExecutionState.
 * The choice is kept in Disable so the parameterless overload can apply it again.
 */
namespace WellaRex {

    /// <summary>
    /// アイドルスリープ抑止処理
    /// </summary>
    static class Idle {
        internal static bool Reproduce = true;
        internal static bool Disable = false;

        /// <summary>
        /// アイドルスリープ抑止
        /// </summary>
        /// <param name="bDisable">true 抑止 false 解除</param>
        internal static void DisableIdle(bool bDisable) {
            Disable = bDisable;
            DisableIdle();
        }
        internal static void DisableIdle() {
            // CONTINUOUS alone clears earlier requirements, while the two added flags stay in
            // force until the next call. A zero return means failure and is reported only when
            // CMy.DevEnv is set.
            Win32Api.W32.EXECUTION_STATE State = Win32Api.W32.EXECUTION_STATE.CONTINUOUS;
            if (Disable) { State |= Win32Api.W32.EXECUTION_STATE.DISPLAY_REQUIRED | Win32Api.W32.EXECUTION_STATE.SYSTEM_REQUIRED; }
            if ((uint)Win32Api.W32.SetThreadExecutionState(State) == 0 && CMy.DevEnv) {
                Library.MsgBoxA.MBox(string.Format("SetThreadExecutionState({0}) failed.", State));
            }
        }
    }
}
