namespace elletor.core
{
    /// <summary>
    /// The tools whose use is posted to the server; the name is what is sent.
    /// </summary>
    public enum ToolsCode
    {
        BuchaLatao,
        ExportarRelatorio,
        ExportarMemorialCalculo,
        TagSentidoFluxo,
        NumerarConexoes,
        ShowSchedulesPage,
        CortarTubos,
        ShowRoomWindow,
        ShowTemplateWindow
    }

    /// <summary>
    /// What a posted use refers to; the lowercase names are the server's.
    /// </summary>
    public enum UseType
    {
        tool,
        family,
        template,
        pump,
        pressurizer,
        group
    }
}
