/*
 * Registers the add-in's failure definitions with Revit and keeps their ids in static fields,
 * which FailureHandling posts messages against. The instance constructor does all the work. For
 * each kind it builds an id from a fixed GUID, creates a definition with a severity and message
 * text, adds one DeleteElements resolution and makes it the default. The fields stay null until
 * the constructor runs. Revit allows failure definitions to be created only during application
 * startup, so construction belongs there.
 */
using Autodesk.Revit.DB;

namespace elletor.core
{
    /// <summary>
    /// Instances carry no state of their own; constructing one is done only for its effect on the
    /// static fields.
    /// </summary>
    public class FailureTypes
    {
        /// <summary>
        /// Each pair holds the id used to post messages and the definition returned on
        /// registration. FailureHandling reads only the id fields.
        /// </summary>
        public static FailureDefinitionId tuboDesconectado_idWarning;
        public static FailureDefinition tuboDesconectado_fdWarning;

        public static FailureDefinitionId conexaoAberta_idWarning;
        public static FailureDefinition conexaoAberta_fdWarning;

        public static FailureDefinitionId compEquivalente_idWarning;
        public static FailureDefinition compEquivalente_fdWarning;

        public static FailureDefinitionId tipoSistema_idWarning;
        public static FailureDefinition tipoSistema_fdWarning;

        public static FailureDefinitionId noConnector_idWarning;
        public static FailureDefinition noConnector_fdWarning;

        public static FailureDefinitionId connSysClassification_idWarning;
        public static FailureDefinition connSysClassification_fdWarning;

        public static FailureDefinitionId doublePipe_idWarning;
        public static FailureDefinition doublePipe_fdWarning;

        /// <summary>
        /// If any call here throws, the fields assigned after it keep their previous values,
        /// usually null. A second run would register the same fixed GUIDs again.
        /// </summary>
        public FailureTypes()
        {
            #region Tubo Desconectado
            // The GUID must stay fixed and unique among definitions, because Revit identifies the
            // failure by it. ShowDisconnectedTubeError posts this id.
            tuboDesconectado_idWarning = new FailureDefinitionId(new System.Guid("0C3F66B5-3E26-4d24-A228-7A8358C76D39"));
            // Error severity means the user must resolve the failure or cancel the transaction;
            // unlike a Warning, it cannot simply be dismissed.
            tuboDesconectado_fdWarning = FailureDefinition.CreateFailureDefinition(tuboDesconectado_idWarning, FailureSeverity.Error, "ELEMENTO DESCONECTADO.\nExiste um trecho com vazamento. Clique em 'Exibir' para verificar o elemento desconectado.");
            // The caption is the text the failure dialog shows for this resolution;
            // typeof(DeleteElements) is the Revit resolution class registered to carry it out.
            tuboDesconectado_fdWarning.AddResolutionType(FailureResolutionType.DeleteElements, "Exibir Elementos", typeof(DeleteElements));
            // SetDefaultResolutionType accepts only a type already added, so it must come after
            // AddResolutionType.
            tuboDesconectado_fdWarning.SetDefaultResolutionType(FailureResolutionType.DeleteElements);
            #endregion
            #region Comprimento Equivalente
            // ShowCompEqError posts this id.
            compEquivalente_idWarning = new FailureDefinitionId(new System.Guid("140BF56F-0701-4099-8046-C8A2C7354F2C"));
            // The only definition here with Warning severity, so it can be acknowledged and the
            // transaction still commits.
            compEquivalente_fdWarning = FailureDefinition.CreateFailureDefinition(compEquivalente_idWarning, FailureSeverity.Warning, "COMPRIMENTO EQUIVALENTE INEXISTENTE.\nA peça hidrossanitária, acessório de tubo ou conexão de tubo não possui o parâmetro 'COMPRIMENTO EQUIVALENTE', dessa forma ele não foi considerado no cálculo. Clique em 'Exibir' para verificar o elemento.\nVocê pode manualmente adicionar o parâmetro de instância na família em questão. Nome do pârametro: 'COMPRIMENTO EQUIVALENTE'.");
            compEquivalente_fdWarning.AddResolutionType(FailureResolutionType.DeleteElements, "Exibir Elementos", typeof(DeleteElements));
            compEquivalente_fdWarning.SetDefaultResolutionType(FailureResolutionType.DeleteElements);
            #endregion
            #region Tipo de Sistema inválido
            // ShowSystemNameError posts this id.
            tipoSistema_idWarning = new FailureDefinitionId(new System.Guid("D4D570C9-179E-462C-A9E8-7A435609C535"));
            // Error severity, like most definitions in this constructor.
            tipoSistema_fdWarning = FailureDefinition.CreateFailureDefinition(tipoSistema_idWarning, FailureSeverity.Error, "TIPO DE SISTEMA INVÁLIDO.\nPara utilizar a ferramenta de cálculo é necessário utilizar o sistema Água fria, quente, distribuição. Clique em 'Exibir' para verificar o tubo com o tipo de sistema errado.");
            tipoSistema_fdWarning.AddResolutionType(FailureResolutionType.DeleteElements, "Exibir Elementos", typeof(DeleteElements));
            tipoSistema_fdWarning.SetDefaultResolutionType(FailureResolutionType.DeleteElements);
            #endregion
            #region Sem Conectores
            // NoConnectorsError posts this id, for a single element per call.
            noConnector_idWarning = new FailureDefinitionId(new System.Guid("1E00882C-D497-4A97-8AF0-C31CB1D70DA5"));
            noConnector_fdWarning = FailureDefinition.CreateFailureDefinition(noConnector_idWarning, FailureSeverity.Error, "COMPRIMENTO EQUIVALENTE INEXISTENTE.\nA peça hidrossanitária, acessório de tubo ou conexão de tubo não possui o parâmetro 'COMPRIMENTO EQUIVALENTE'. Clique em 'Exibir' para verificar o elemento.\nVocê pode manualmente adicionar o parâmetro de instância na família em questão. Nome do pârametro: 'COMPRIMENTO EQUIVALENTE'.");
            noConnector_fdWarning.AddResolutionType(FailureResolutionType.DeleteElements, "Exibir Elementos", typeof(DeleteElements));
            noConnector_fdWarning.SetDefaultResolutionType(FailureResolutionType.DeleteElements);
            #endregion
            #region Último elemento incorreto
            // ShowPipeAccessorySysClassificationError posts this id.
            connSysClassification_idWarning = new FailureDefinitionId(new System.Guid("3E3C0FC1-9D42-4242-AB59-400D6EC7C7AE"));
            // The message text is long and holds line breaks; Revit shows it as given in the
            // failure dialog.
            connSysClassification_fdWarning = FailureDefinition.CreateFailureDefinition(connSysClassification_idWarning, FailureSeverity.Error, "ÚLTIMO ELEMENTO DO TRECHO A MONTANTE NÃO PODE SER UM ACESSÓRIO DE TUBO.\nO último elemento a montante do ponto de utilização deve ser uma peça hidrossanitária com conector de saída (geralmente reservatórios ou tomadas de água), crivos e outros acessórios de tubo não podem ser o último elemento do trecho. Caso o erro persista verifique se os conectores do acessório possuem a classificação de sistema 'GLOBAL'. Clique em 'Exibir' para verificar o acessório de tubo em questão e modifique a classificação do sistema de todos os conectores da peça em Editar Família.");
            connSysClassification_fdWarning.AddResolutionType(FailureResolutionType.DeleteElements, "Exibir Elementos", typeof(DeleteElements));
            connSysClassification_fdWarning.SetDefaultResolutionType(FailureResolutionType.DeleteElements);
            #endregion
            #region Pipes in sequence
            // ShowDoublePipeError posts this id.
            doublePipe_idWarning = new FailureDefinitionId(new System.Guid("8C6032B2-8E2C-4800-800E-68997786C4E8"));
            doublePipe_fdWarning = FailureDefinition.CreateFailureDefinition(doublePipe_idWarning, FailureSeverity.Error, "Tubos em sequência.\nExistem tubos em sequência no seu projeto, sem uma família de conexão entre eles. Clique em 'Exibir' para verificar o tubo.");
            // Same resolution pattern as the other definitions; the caption string here is its own
            // literal, not shared with the others.
            doublePipe_fdWarning.AddResolutionType(FailureResolutionType.DeleteElements, "Exibir Elemento", typeof(DeleteElements));
            // The default must again name the type added on the line above, or the call is
            // rejected.
            doublePipe_fdWarning.SetDefaultResolutionType(FailureResolutionType.DeleteElements);
            #endregion
        }
    }
}
