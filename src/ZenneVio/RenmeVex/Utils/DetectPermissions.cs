/*
 * Reports whether the Windows account the code runs under is in the built-in Administrators,
 * Guests or Users group. Each method builds a WindowsPrincipal from the current Windows identity
 * and asks IsInRole about one built-in role; the methods share no state and can be called in any
 * order.
 */
using System;
using System.Security.Principal;

namespace ZenneVio.RenmeVex.Utils
{
  public  class DetectPermissions
    {
        /// <summary>
        /// 验证用户是否管理员
        /// </summary>
        /// <returns>返回true为管理员，返回false为非管理员</returns>
        public static bool GetAdminRole()
        {
            // Sets the app domain's thread principal policy, but the role check below uses
            // GetCurrent directly rather than the thread principal.
            AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
            WindowsIdentity windowsIdent = WindowsIdentity.GetCurrent();
            WindowsPrincipal windowsPrinc = new WindowsPrincipal(windowsIdent);
            return windowsPrinc.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// 验证用户是不是guest来宾身份访问者
        /// </summary>
        /// <returns>返回true为guest来宾身份访问者，返回false为非来宾</returns>
        public static bool GetGuestRole()
        {
            AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
            WindowsIdentity windowsIdent = WindowsIdentity.GetCurrent();
            WindowsPrincipal windowsPrinc = new WindowsPrincipal(windowsIdent);
            return windowsPrinc.IsInRole(WindowsBuiltInRole.Guest);
        }
        /// <summary>
        /// 验证是否是合法权限用户
        /// </summary>
        /// <returns>返回true为权限用户</returns>
        public static bool GetUserRole()
        {
            AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
            WindowsIdentity windowsIdent = WindowsIdentity.GetCurrent();
            WindowsPrincipal windowsPrinc = new WindowsPrincipal(windowsIdent);
            // An account can belong to several groups, so this and GetAdminRole can both return
            // true.
            return windowsPrinc.IsInRole(WindowsBuiltInRole.User);
        }
    }
}
