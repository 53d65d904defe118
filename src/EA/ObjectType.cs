using System;
using System.Runtime.InteropServices;

namespace EA
{
    /// <summary>
    /// The fixed GUID from System.Runtime.InteropServices gives this enum a stable identity when it
    /// is exported to COM.
    /// </summary>
    [Guid("5E1E504C-95C7-4B14-A0F6-70329F70084A")]
    public enum ObjectType
    {
        /// <summary>
        /// otNone is pinned to 0, which is also the default value of any uninitialized ObjectType.
        /// </summary>
        otNone = 0,

        /// <summary>
        /// Each later member counts up by one from otNone, so otProject is 1 and otElement is 4;
        /// inserting or reordering members shifts every value after it.
        /// </summary>
        otProject,
        otRepository,
        otCollection,
        otElement,
        otPackage,
        otModel,
        otConnector,
        otDiagram,
        otRequirement,
        otScenario,
        otConstraint,
        otTaggedValue,
        otFile,
        otEffort,
        otMetric,
        otIssue,
        otRisk,
        otTest,
        otDiagramObject,
        otDiagramLink,
        otResource,
        otConnectorEnd,
        otAttribute,
        otMethod,
        otParameter,
        otClient,
        otAuthor,
        otDatatype,        
        otStereotype,
        otTask,
        otTerm,
        otProjectIssues,
        otAttributeConstraint,
        otAttributeTag,
        otMethodConstraint,
        otMethodTag ,
        otConnectorConstraint,
        otConnectorTag ,
        otProjectResource,
	    otReference,
	    otRoleTag ,
	    otCustomProperty,
        otPartition,
        otTransition,
        otEventProperty,
        otEventProperties,
        otPropertyType,
        otProperties,
        otProperty,
        otSwimlaneDef,
        otSwimlanes,
        otSwimlane,
        otModelWatcher,
        otScenarioStep,
        otScenarioExtension,
        otParamTag,
        otProjectRole,
        otDocumentGenerator,
        otMailInterface,
        otSimulation,
        otTemplateBinding,
        /// <summary>
        /// otTemplateParameter is last, with value 62, so appending new members after it keeps all
        /// existing numeric values unchanged.
        /// </summary>
        otTemplateParameter
    };

}
