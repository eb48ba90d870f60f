/*
 * Numbers every failure code the gateway can report, in blocks by hundreds from 20000 upward:
 * session, database, message commit and send, capabilities, schema and receipt, configuration,
 * directory, registry, users and passwords, encryption, prepopulation, host objects, entities,
 * news, protocols, instances and dates. Most blocks set only their first value and let the rest
 * count up by one. A few members set their own values out of order. The capability block instead
 * adds bits for each capability that is missing.
 */
namespace LORVARA.Gateway.InterfaceTypes
{
    /// <summary>
    /// A member without an initializer takes the previous member's value plus one, so inserting or
    /// reordering members inside a block shifts every later code in that block.
    /// </summary>
    public enum ErrorEnum
    {
        /// <summary>
        /// This block starts at 20101, so it runs from 20101 up to RequiresSecureConnectionError at
        /// 20111.
        /// </summary>
        RequestNotAuthorised = 20101,
        UnexpectedErrorLoggingOn,
        NoInstanceConfigObject,
        UnexpectedErrorAuthenticatingSession,
        UnexpectedErrorGettingSessionKey,
        SessionKeyIsEmpty,
        SessionKeyHasInvalidFormat,
        SessionKeyHasInvalidLength,
        SessionTimedOut,
        SessionAuthorisationError,
        RequiresSecureConnectionError,

        UnexpectedErrorOpeningDbConnection = 20200,
        UnexpectedErrorSavingMessageToDb,
        UnexpectedErrorChangingMessageStatusInDb,
        UnexpectedErrorSavingAttachments,

        MsgAlreadyCommitted = 20300,
        InvalidMessageType,
        InvalidSender,
        InvalidRecipient,
        InactiveRecipient,
        UserNotAuthorised,
        InactiveSender,
        InvalidUser,
        UnexpectedErrorCommittingMsg,
        UnexpectedErrorRetrievingMessageSummary,

        /// <summary>
        /// Restarts at 20350; the run above ends at UnexpectedErrorRetrievingMessageSummary, which
        /// is 20309.
        /// </summary>
        UnexpectedErrorSendingMessage = 20350,
        UnexpectedErrorGettingAttachmentsFromDb,
        UnexpectedErrorGettingUrl,
        UnexpectedErrorPreparingSend,
        UnexpectedErrorDoingSend,
        UnexpectedErrorSendingCopies,

        /// <summary>
        /// Each single missing capability is 20000 plus one bit: requester grant 2, requester
        /// access 4, provider grant 8, provider access 16.
        /// </summary>
        NoRequesterGrantCapability = 20002,
        NoRequesterAccessCapability = 20004,
        NoProviderGrantCapbility = 20008,
        NoProviderAccessCapability = 20016,

        /// <summary>
        /// Two missing capabilities add their bits, for example 20000 + 2 + 4 = 20006 for requester
        /// grant and access, and 20000 + 8 + 16 = 20024 for both provider capabilities.
        /// </summary>
        NoReqGrantAndAccessCapab = 20006,
        NoReqAndProvGrantCapab = 20010,
        NoReqGrantAndProvAcessCapab = 20018,
        NoReqAccessAndProvGrantCapab = 20012,
        NoReqAccessAndProvAccessCapab = 20020,
        NoProvGrantAndAcceessCapab = 20024,

        /// <summary>
        /// Three missing capabilities add three bits, for example 20000 + 2 + 4 + 8 = 20014.
        /// NoCapabilitiesAtAll adds all four, 20000 + 30 = 20030. Every sum stays below 20101, so
        /// none clashes with the session block.
        /// </summary>
        NoReqGrantAndAccessAndProvGrant = 20014,
        NoReqGrantAndAccessAndProvAccess = 20022,
        NoReqGrantAndProvGrantAndAccess = 20026,
        NoReqAccessAndProvGrantAndAccess = 20028,
        NoCapabilitiesAtAll = 20030,

        /// <summary>
        /// The schema codes run from 20400 to 20405.
        /// </summary>
        FailedSchemaValidation = 20400,
        XmlParseError,
        ErrorLoadingSchema,
        ErrorLoadingMsgSchemaConfigFile,
        CannotFindSchemaNamespace,
        CannotFindSchemaUrl,
        /// <summary>
        /// From here the members set their own values out of order: 20499, then 20498, then 20460
        /// with the two members after it at 20461 and 20462, then 20450.
        /// </summary>
        UnexpectedErrorReceivingMessage = 20499,
        UnexpectedErrorReceivingAttachment = 20498,
        InvalidAttachment = 20460,
        InvalidContentType,
        DestinationCannotReceiveAttachments,
        UnexpectedErrorLoadingMessage = 20450,

        CannotFindConfig = 20500,
        /// <summary>
        /// Counting up from 20600, unexpectedErrorGettingUserCapabilities lands on 20614, so the
        /// explicit 20615 below continues the run without a gap or a clash.
        /// </summary>
        UnexpectedErrorLookingUpEntityIdFromCode = 20600,
        EntityNotFound,
        UnexpectedErrorLookingUpExtra,
        UnexpectedErrorGettingDescendentsThatCanReceiveMessage,
        UnexpectedErrorGettingChildren,
        ErrorFormattingEntitiesCollection,
        UnexpectedErrorGettingRootEntity,
        RootEntityNotFound,
        InvalidEntityId,
        InvalidEntityTypeId,
        QueryNotAllowed,
        EntityIsInActive,
        UnexpectedErrorGettingHealthBoardForEntity,
        unexpectedErrorGettingEntityCapabilities,
        unexpectedErrorGettingUserCapabilities,
        UnexpectedErrorAddingEntityCapability = 20615,
        UnexpectedErrorRemovingEntityCapability,
        UnexpectedErrorAddingEntityExtra,
        UnexpectedErrorUpdatingEntityExtra,
        UnexpectedErrorRemovingEntityExtra,
        UnexpectedErrorAddingEntity,
        UnexpectedErrorUpdatingEntity,

        UnableToOpenRegistryKey = 20700,
        MissingValueFromRegistryKey,
        UnableToRetrieveInstancesFromRegistry,
        UnableToOpenInstanceFromRegistry,
        MissingInstanceName,
        MissingApplicationName,
        MissingProgId,
        MissingToken,
        MissingSystemVariable,
        MissingLogonParameters,
        UnexpectedErrorGettingLogonPage,
        UnexpectedErrorGettingInstances,
        UnexpectedErrorValidatingInstance,

        UnexpectedErrorRetrievingUserDetails = 20800,
        MoreThanOneUserWithUserNamePasswordCombination,
        NoActiveUserwithUserNamePasswordCombination,
        UnableToDecryptUserPassword,
        IncorrectUsernamePasswordCombination,
        UnableToEncryptUserPassword,
        UnexpectedErrorRetrievingPasswordRules,
        UnexpectedErrorRetrievingPasswordHistory,
        PasswordTooShort,
        PasswordTooFewCharacters,
        PasswordTooFewDigits,
        PasswordContainsSpace,
        PasswordHasBeenUsedBefore,
        PasswordIsSameAsOldPassword,
        UnexpectedErrorChangingUserPassword,

        UnableToDecrypt = 20900,
        UnableToEncrypt,

        ErrorLoadingPrepopulationXmlFiles = 21000,
        ErrorRetrievingFiltersCollection,
        ErrorRetrievingObjectAttributeValue,
        ErrorRetrievingNodeInnerText,
        ErrorCreatingPrepopulationStylesheet,
        ProblemCreatingOrAppendingAttributeNode,
        ErrorFilteringPatientDetails,
        ErrorLoadingFilterStylesheet,
        ErrorApplyingFilterStylesheet,
        ErrorCreatingDataEntryXml,
        ErrorCreatingNamespaceManager,
        ErrorLoadingXml,
        ErrorApplyingXpath,
        ErrorLoopingThroughQuestionNodes,
        ErrorGettingOptionAttibute,
        ErrorRetrievingAttributeValue,
        ErrorSelectingGenericFiltersForQuestion,
        ErrorSelectingPatientDetailsFromXml,
        ErrorAppendingDataEntryXmlNode,
        UnexpectedErrorGettingSchemaVersionFromPatientDetailsXml,
        UnexpectedErrorWritingPatientDetailsToDisk,
        UnexpectedErrorGettingCountAttributeFromGenericFilter,
        UnexpectedErrorSortingAndRestrictingSelectedPatientDetails,

        UnableToGetAspRequestObject = 21101,
        NoAbsolutePathFound,
        UnableToGetAspServerObject,

        MissingEntityName = 21200,
        MissingEntityCode,
        MissingEntityTypeId,
        MissingParentEntityId,
        UnexpectedErrorRetrievingRootEntity,

        UnexpectedErrorAddingNewsItem = 21300,
        UnexpectedErrorRemovingNewsItem,
        UnexpectedErrorAddingUser,
        UnexpectedErrorRemovingUser,
        UnexpectedErrorAddingUserCapability,
        UnexpectedErrorRemovingUserCapability,
        UnexpectedErrorLoadingNewsItems,

        UnexpectedErrorSavingProtocol = 21400,
        UnexpectedErrorRemovingProtocol,
        UnexpectedErrorLoadingProtocol,

        UnexpectedErrorSettingInstance = 21500,

        UnexpectedErrorConvertingStringToDate = 21600
    }
}
