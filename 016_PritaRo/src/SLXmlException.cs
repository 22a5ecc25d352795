using System;
using System.Xml;

namespace PritaRo
{
  /// <summary>
  /// Use this exception to signal XML file errors.
  /// </summary>
  public class SLXmlException : System.Xml.XmlException
  {
    #region Protected Members
      /// <summary>
      /// Gives access to the current titleLog object
      /// </summary>
    protected TitleLog _titleLog = null;
    #endregion

    /// <summary>
    /// Creates a new SLXmlException
    /// </summary>
    /// <param name="titleLog">The current TitleLog or null</param>
    /// <param name="message">The exception message text</param>
    /// <param name="innerException">The actual exception that was the cause of this exception</param>
    /// <param name="lineNumber">Line number from the offending XML document</param>
    /// <param name="linePosition">Position at the line from the offending XML document</param>
    public SLXmlException(TitleLog titleLog, 
                          string message, 
                          Exception innerException, 
                          int lineNumber, 
                          int linePosition) : 
      base(message, innerException, lineNumber, linePosition)
    {
      _titleLog = titleLog;
      if(_titleLog != null)
      {
        _titleLog.TraceError(Message);
      }
    }

    /// <summary>
    /// Creates a new SLXmlException
    /// </summary>
    /// <param name="titleLog">The current TitleLog or null</param>
    /// <param name="innerException">Exception that is the cause of this exception</param>
    public SLXmlException(TitleLog titleLog,System.Xml.XmlException innerException) : 
                     this(titleLog,innerException.Message,innerException,0,0)
    {
    }

    /// <summary>
    /// Creates a new SLXmlException
    /// </summary>
    /// <param name="titleLog">The current TitleLog or null</param>
    /// <param name="message">The exception message text</param>
    public SLXmlException(TitleLog titleLog,string message) : base(message)
    {
      _titleLog = titleLog;
      if(_titleLog != null)
      {
        _titleLog.TraceError(Message);
      }
    }
  }
}
