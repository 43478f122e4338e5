/*
 * Reports whether AR can run and shows AR error messages. IsSupported needs both
 * ARUtil_IsSupported and ARManager's session config to report support. ShowError passes localized
 * Settings and Close labels to ARUtil_ShowError, which writes everything to the error log.
 */
using UnityEngine;

// Utilities for querying AR support and reporting AR errors to the user.
public class ARUtil {
  static bool _isSupported = false;
  static bool _initialized = false;

  public static bool IsSupported
  {
    get
    {
      // _initialized is set before the check runs, so the answer is computed once and cached, even
      // when it is false.
      if (!_initialized)
      {
        _initialized = true;
        _isSupported = CheckIfSupported();
      }
      return _isSupported;
    }
  }

  public static void ShowError(string title, string msg)
  {
    ARUtil_ShowError(title, msg, "native_ui_settings".Localize(), "native_ui_close".Localize());
  }

  static bool CheckIfSupported()
  {
    if (!ARUtil_IsSupported())
    {
      return false;
    }
    return ARManager.GetSessionConfig().IsSupported;
  }

  private static bool ARUtil_IsSupported() {
    return true;
  }

  private static void ARUtil_ShowError(string title, string reason, string settingsButton, string closeButton) {
    Debug.LogError("ErrorDialog. title="+title+"  reason="+reason+ "  "+settingsButton+"  "+closeButton);
  }
}
