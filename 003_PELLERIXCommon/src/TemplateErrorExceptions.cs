using System;

namespace PELLERIX.Common;

public class TemplateErrorExceptions : Exception
{
    #region Properties

    /// <summary>
    /// Template-Objekt wo der Fehler im Exception liegt
    /// </summary>
    public Template2 Template { get; set; }

    /// <summary>
    /// Template-Teil wo der Fehler im Exception liegt
    /// </summary>
    public string Part { get; set; }
    #endregion

    /// <summary>
    /// Konstruktor TemplateErrorExceptions
    /// </summary>
    /// <param name="tmpl">Template-Objekt</param>
    /// <param name="msg">Fehlermeldung</param>
    /// <param name="part">Template-Teil in dem der Fehler liegt</param>
    public TemplateErrorExceptions(Template2 tmpl, string msg, string part) : base(msg)
    {
        // Part holds the raw text of the block that failed, kept to locate the error inside the
        // template.
        Template = tmpl;
        Part = part;
    }
}
