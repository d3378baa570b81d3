/*
 * Runs the component's three validators in a fixed order: custom properties, then the connection,
 * then the output columns. The first validator to throw stops the rest, so a bad property setting
 * means no connection check and no column check run. A missing output column is rethrown to the
 * caller. Any other exception is reported through FireError on the component metadata and then
 * swallowed, so ValidateComponent returns normally.
 */
using System;
using ActiveDirectoryETL.DesignTime.CustomPropertiesConfiguration;
using LDAPETL.DesignTime.Validation;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;

namespace ActiveDirectoryETL.DesignTime.Validation
{
    public class ValidationOrchestrator
    {
        private readonly IDTSComponentMetaData100 activeDirectoryDataFlowSourceDesignTimeNative;
        private readonly CustomPropertiesValidator customPropertiesValidator;
        private readonly ActiveDirectoryConnectionValidator activeDirectoryConnectionValidator;
        private readonly ColumnValidator columnValidator;

        public ValidationOrchestrator(IDTSComponentMetaData100 activeDirectoryDataFlowSourceDesignTimeNative, CustomPropertiesManager customPropertiesManager)
        {
            this.activeDirectoryDataFlowSourceDesignTimeNative = activeDirectoryDataFlowSourceDesignTimeNative;
            customPropertiesValidator = new CustomPropertiesValidator(customPropertiesManager);
            activeDirectoryConnectionValidator = new ActiveDirectoryConnectionValidator(customPropertiesManager);
            // The column validator gets both the metadata and the properties, since it compares
            // output columns against configured settings.
            columnValidator = new ColumnValidator(activeDirectoryDataFlowSourceDesignTimeNative, customPropertiesManager);
        }

        public void ValidateComponent()
        {
            try
            {
                customPropertiesValidator.Validate();
                activeDirectoryConnectionValidator.Validate();
                columnValidator.Validate();
            }
            catch (MissingOutputColumnException ex)
            {
                // Rethrown as a new exception carrying only the message, so the caller still
                // receives this type but not the original stack trace.
                throw new MissingOutputColumnException(ex.Message);
            }
            catch (Exception ex)
            {
                bool cancel;
                // Error code and help context are both zero and the help file is empty; the cancel
                // flag is received but not read.
                activeDirectoryDataFlowSourceDesignTimeNative.FireError(0,
                    activeDirectoryDataFlowSourceDesignTimeNative.Name,
                    ex.Message,
                    string.Empty,
                    0,
                    out cancel);
            }
        }
    }
}
