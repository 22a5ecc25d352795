/*
 * Names the system icons a message box can show, plus None.
 */
namespace Common
{
  public enum SystemIcon {None, Application, Asterisk, Error, Exclamation, Hand, Information, Question, Shield, Warning, WinLogo}
}
