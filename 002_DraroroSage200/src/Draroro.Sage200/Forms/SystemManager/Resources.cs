namespace Draroro.Sage200.Common.Extensions
{
    /// <summary>The strings of the analysis code values import screen.</summary>
    internal static class Resources
    {
        internal const string ExceptionNoFileSelected = "Please select the file of values to import.";
        /// <summary>
        /// {0} is the number of errors found in the file.
        /// </summary>
        internal const string ExceptionInvalidValuesFileContent = "The values file has {0} error(s) and was not imported.";
        internal const string FormTitleImportAnalysisCodeValues = "Import Analysis Code Values";
        internal const string FormTitleImportErrors = "Import Errors";
        /// <summary>
        /// Starts with a space so it can follow another message directly.
        /// </summary>
        internal const string MessageBoxErrorsOccurred = " No changes were made; see the errors listed. Codes that do not exist are created when 'Discomment document relationships' is ticked.";
        internal const string MessageBoxImportAnalysisCodes = "Import Analysis Codes";
        /// <summary>
        /// {0} is the number of values imported.
        /// </summary>
        internal const string MessageBoxValueImportResult = "Values imported: {0}.";
        /// <summary>
        /// {0} names the code whose values are replaced; its values missing from the file are
        /// deleted.
        /// </summary>
        internal const string QuestionDeleteAllValues = "'Create new values and use the first value as master' replaces the values: values of '{0}' that are not in the file will be deleted. Continue?";
        internal const string QuestionForceCreationRetroactively = "'Create new values and use the first value as master' replaces the values: existing values of the codes in the file that are not in the file will be deleted. Continue?";
    }
}
