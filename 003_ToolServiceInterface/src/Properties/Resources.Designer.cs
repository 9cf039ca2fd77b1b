namespace ToolServiceInterface.Properties {
    using System;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ToolServiceInterface.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to After OK was clicked in Edit, writing the values back failed. Field number: {0}..
        /// </summary>
        internal static string After_OK_is_clicked_in_Edit__write_values_back_to_the_object__Field_number___0__meets_error_ {
            get {
                return ResourceManager.GetString("After_OK_is_clicked_in_Edit__write_values_back_to_the_object__Field_number___0__meets_error_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Apply calibration value.
        /// </summary>
        internal static string Apply_calibration_value {
            get {
                return ResourceManager.GetString("Apply_calibration_value", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Applying calibration value was completed.
        /// </summary>
        internal static string Applying_calibration_value_was_completed {
            get {
                return ResourceManager.GetString("Applying_calibration_value_was_completed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to continue?.
        /// </summary>
        internal static string Are_you_sure_to_continue_ {
            get {
                return ResourceManager.GetString("Are_you_sure_to_continue_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Are you sure you want to go on and copy the source memory to the target memory?.
        /// </summary>
        internal static string Are_you_sure_to_go_next_in_order_to_copy_the_source_memory_to_the_target_memory_ {
            get {
                return ResourceManager.GetString("Are_you_sure_to_go_next_in_order_to_copy_the_source_memory_to_the_target_memory_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Because the ident number {0} cannot be found in the DB..
        /// </summary>
        internal static string Because_the_ident_number___0__cannot_be_found_in_the_DB_ {
            get {
                return ResourceManager.GetString("Because_the_ident_number___0__cannot_be_found_in_the_DB_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Because the serial number {0} is invalid in the DB..
        /// </summary>
        internal static string Because_the_serial_number___0__is_invalid_in_the_DB_ {
            get {
                return ResourceManager.GetString("Because_the_serial_number___0__is_invalid_in_the_DB_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Before resetting the service counter: has all the maintenance been done?.
        /// </summary>
        internal static string Before_resetting_the_service_counter__have_all_the_maintenance_been_done_ {
            get {
                return ResourceManager.GetString("Before_resetting_the_service_counter__have_all_the_maintenance_been_done_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calibration NOT successfully completed.
        /// </summary>
        internal static string Calibration_NOT_successfully_completed {
            get {
                return ResourceManager.GetString("Calibration_NOT_successfully_completed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calibration failed.
        /// </summary>
        internal static string Calibration_failed {
            get {
                return ResourceManager.GetString("Calibration_failed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calibration is completed. Save?.
        /// </summary>
        internal static string Calibration_is_completed__save_ {
            get {
                return ResourceManager.GetString("Calibration_is_completed__save_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calibration is in progress, please wait.
        /// </summary>
        internal static string Calibration_is_in_progress__please_wait {
            get {
                return ResourceManager.GetString("Calibration_is_in_progress__please_wait", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calibration is off..
        /// </summary>
        internal static string Calibration_is_off_ {
            get {
                return ResourceManager.GetString("Calibration_is_off_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calibration is still in progress. Are you sure you want to stop the following procedures?.
        /// </summary>
        internal static string Calibration_is_still_in_process__are_you_sure_to_stop_the_following_procedures_ {
            get {
                return ResourceManager.GetString("Calibration_is_still_in_process__are_you_sure_to_stop_the_following_procedures_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calibration is successfully completed.
        /// </summary>
        internal static string Calibration_is_successfully_completed {
            get {
                return ResourceManager.GetString("Calibration_is_successfully_completed", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calibration of Start Switch / Buttons.
        /// </summary>
        internal static string Calibration_of_Start_Switch___Buttons {
            get {
                return ResourceManager.GetString("Calibration_of_Start_Switch___Buttons", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calibration ok.
        /// </summary>
        internal static string Calibration_ok {
            get {
                return ResourceManager.GetString("Calibration_ok", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Calibration value was read.
        /// </summary>
        internal static string Calibration_value_was_read {
            get {
                return ResourceManager.GetString("Calibration_value_was_read", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot access the database ({0})..
        /// </summary>
        internal static string Cannot_access_the_database___0__ {
            get {
                return ResourceManager.GetString("Cannot_access_the_database___0__", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot find the ident number {0} in the group {1}..
        /// </summary>
        internal static string Cannot_find_the_Ident_number__0__in_the_group__1__ {
            get {
                return ResourceManager.GetString("Cannot_find_the_Ident_number__0__in_the_group__1__", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot find the ServiceData (Field No. {0}) in group {1}!.
        /// </summary>
        internal static string Cannot_find_the_ServiceData__Field_No__0___in_group__1__ {
            get {
                return ResourceManager.GetString("Cannot_find_the_ServiceData__Field_No__0___in_group__1__", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot find this source ident number {0} in the DB..
        /// </summary>
        internal static string Cannot_find_this_source_ident_number__0__in_the_DB_ {
            get {
                return ResourceManager.GetString("Cannot_find_this_source_ident_number__0__in_the_DB_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot find this target ident number {0} in the DB..
        /// </summary>
        internal static string Cannot_find_this_target_ident_number__0__in_the_DB_ {
            get {
                return ResourceManager.GetString("Cannot_find_this_target_ident_number__0__in_the_DB_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot read calibration value.
        /// </summary>
        internal static string Cannot_read_calibration_value {
            get {
                return ResourceManager.GetString("Cannot_read_calibration_value", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cannot write calibration value.
        /// </summary>
        internal static string Cannot_write_calibration_value {
            get {
                return ResourceManager.GetString("Cannot_write_calibration_value", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Check for servo errors.
        /// </summary>
        internal static string Check_for_servo_errors {
            get {
                return ResourceManager.GetString("Check_for_servo_errors", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Clear servo errors.
        /// </summary>
        internal static string Clear_servo_errors {
            get {
                return ResourceManager.GetString("Clear_servo_errors", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Close calibration..
        /// </summary>
        internal static string Close_calibration_ {
            get {
                return ResourceManager.GetString("Close_calibration_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CommunicationProtocol is not predefined in the DB for this group..
        /// </summary>
        internal static string CommunicationProtocol_is_not_predefined_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("CommunicationProtocol_is_not_predefined_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Connecting to Host: {0}, port: {1}.
        /// </summary>
        internal static string Connecting_to_Host___0___port___1_ {
            get {
                return ResourceManager.GetString("Connecting_to_Host___0___port___1_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Convert parameters.
        /// </summary>
        internal static string Convert_parameters {
            get {
                return ResourceManager.GetString("Convert_parameters", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to DataType for ValueID {0} of MaterialGroupId {1} is missing!.
        /// </summary>
        internal static string DataType_for_ValueID__0__of_MaterialGroupId__1__is_missing_ {
            get {
                return ResourceManager.GetString("DataType_for_ValueID__0__of_MaterialGroupId__1__is_missing_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Data is not written!.
        /// </summary>
        internal static string Data_is_not_written_ {
            get {
                return ResourceManager.GetString("Data_is_not_written_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Default Value.
        /// </summary>
        internal static string Default_Value {
            get {
                return ResourceManager.GetString("Default_Value", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Default servo parameters were loaded.
        /// </summary>
        internal static string Default_servo_parameters_were_loaded {
            get {
                return ResourceManager.GetString("Default_servo_parameters_were_loaded", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Destination: ident no. {0}.
        /// </summary>
        internal static string Destination__ident_no___0_ {
            get {
                return ResourceManager.GetString("Destination__ident_no___0_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Destination: serial no. {0}.
        /// </summary>
        internal static string Destination__serial_no___0_ {
            get {
                return ResourceManager.GetString("Destination__serial_no___0_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Device not recognized.{0}The identification number and the serial number are empty..
        /// </summary>
        internal static string Device_not_recognized__0_The_identification_number_and_the_serial_number_are_empty_ {
            get {
                return ResourceManager.GetString("Device_not_recognized__0_The_identification_number_and_the_serial_number_are_empty_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Device not recognized.{0}The identification number is a factory default value..
        /// </summary>
        internal static string Device_not_recognized__0_The_identification_number_is_a_factory_default_value_ {
            get {
                return ResourceManager.GetString("Device_not_recognized__0_The_identification_number_is_a_factory_default_value_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Difference: {0}Field {1}: expected: {2}, actual: {3}.
        /// </summary>
        internal static string Difference____0_Field__1___expected___2___actual___3_ {
            get {
                return ResourceManager.GetString("Difference____0_Field__1___expected___2___actual___3_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Do not press button #1.
        /// </summary>
        internal static string Do_not_press_button__1 {
            get {
                return ResourceManager.GetString("Do_not_press_button__1", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Do not press button #2.
        /// </summary>
        internal static string Do_not_press_button__2 {
            get {
                return ResourceManager.GetString("Do_not_press_button__2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Do you also want to overwrite the existing data of the following parameters with default values?.
        /// </summary>
        internal static string Do_you_also_want_to_overwrite_the_existing_data_of_the_following_parameters_with_default_values_ {
            get {
                return ResourceManager.GetString("Do_you_also_want_to_overwrite_the_existing_data_of_the_following_parameters_with_default_values_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to EEPROM was initialized.
        /// </summary>
        internal static string EEPROM_was_initialized {
            get {
                return ResourceManager.GetString("EEPROM_was_initialized", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to EEPROM was verified.
        /// </summary>
        internal static string EEPROM_was_verified {
            get {
                return ResourceManager.GetString("EEPROM_was_verified", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Edit.
        /// </summary>
        internal static string Edit {
            get {
                return ResourceManager.GetString("Edit", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Field Number.
        /// </summary>
        internal static string Field_Number {
            get {
                return ResourceManager.GetString("Field_Number", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Field number:.
        /// </summary>
        internal static string Field_number_ {
            get {
                return ResourceManager.GetString("Field_number_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to GroupName is not predefined in the DB for this group..
        /// </summary>
        internal static string GroupName_is_not_predefined_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("GroupName_is_not_predefined_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to If you want to copy, you must read the target device before editing..
        /// </summary>
        internal static string If_you_want_to_copy__you_must_read_the_target_device_before_editing_ {
            get {
                return ResourceManager.GetString("If_you_want_to_copy__you_must_read_the_target_device_before_editing_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to IgnoreVerificationFieldList is incorrectly defined in the DB for this group..
        /// </summary>
        internal static string IgnoreVerificationFieldList_is_incorrectly_defined_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("IgnoreVerificationFieldList_is_incorrectly_defined_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to IgnoreVerificationFieldList is not predefined in the DB for this group..
        /// </summary>
        internal static string IgnoreVerificationFieldList_is_not_predefined_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("IgnoreVerificationFieldList_is_not_predefined_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Initialize EEPROM.
        /// </summary>
        internal static string Initialize_EEPROM {
            get {
                return ResourceManager.GetString("Initialize_EEPROM", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to LdrcResetFieldList is incorrectly defined in the DB for this group..
        /// </summary>
        internal static string LdrcResetFieldList_is_incorrectly_defined_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("LdrcResetFieldList_is_incorrectly_defined_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to LdrcResetFieldList is not predefined in the DB for this group..
        /// </summary>
        internal static string LdrcResetFieldList_is_not_predefined_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("LdrcResetFieldList_is_not_predefined_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Load default servo parameters.
        /// </summary>
        internal static string Load_default_servo_parameters {
            get {
                return ResourceManager.GetString("Load_default_servo_parameters", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Maintain the position of the start switch / button..
        /// </summary>
        internal static string Maintain_the_position_of_the_start_switch___button_ {
            get {
                return ResourceManager.GetString("Maintain_the_position_of_the_start_switch___button_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Measured values are not within the permissible range..
        /// </summary>
        internal static string Measured_values_are_not_within_the_permissible_range_ {
            get {
                return ResourceManager.GetString("Measured_values_are_not_within_the_permissible_range_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Neither the ident number nor the serial number may be empty..
        /// </summary>
        internal static string Neither_the_ident_number_nor_serial_number_could_be_null_ {
            get {
                return ResourceManager.GetString("Neither_the_ident_number_nor_serial_number_could_be_null_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No..
        /// </summary>
        internal static string No_ {
            get {
                return ResourceManager.GetString("No_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No definitions found for group {0}!.
        /// </summary>
        internal static string No_Definitions_found_for_Group__0__ {
            get {
                return ResourceManager.GetString("No_Definitions_found_for_Group__0__", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No default values were found for this material number: {0}.
        /// </summary>
        internal static string No_default_values_were_found_for_this_material_number___0_ {
            get {
                return ResourceManager.GetString("No_default_values_were_found_for_this_material_number___0_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No group is selected!.
        /// </summary>
        internal static string No_group_is_selected_ {
            get {
                return ResourceManager.GetString("No_group_is_selected_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No license!{0}Please install a license with the DORMELIA License Manager first..
        /// </summary>
        internal static string No_license__0_Please_install_a_license_with_the_DORMELIA_License_Manager_first_ {
            get {
                return ResourceManager.GetString("No_license__0_Please_install_a_license_with_the_DORMELIA_License_Manager_first_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No servo errors.
        /// </summary>
        internal static string No_servo_errors {
            get {
                return ResourceManager.GetString("No_servo_errors", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No stable measurement is possible..
        /// </summary>
        internal static string No_stable_measurement_is_possible_ {
            get {
                return ResourceManager.GetString("No_stable_measurement_is_possible_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Original Value.
        /// </summary>
        internal static string Original_Value {
            get {
                return ResourceManager.GetString("Original_Value", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OverallCounterResetFieldList is incompletely defined in the DB for this group..
        /// </summary>
        internal static string OverallCounterResetFieldList_is_incompletely_defined_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("OverallCounterResetFieldList_is_incompletely_defined_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OverallCounterResetFieldList is incorrectly defined in the DB for this group..
        /// </summary>
        internal static string OverallCounterResetFieldList_is_incorrectly_defined_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("OverallCounterResetFieldList_is_incorrectly_defined_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OverallCounterResetFieldList is not predefined in the DB for this group..
        /// </summary>
        internal static string OverallCounterResetFieldList_is_not_predefined_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("OverallCounterResetFieldList_is_not_predefined_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OverviewTableFieldList is incorrectly defined in the DB for this group..
        /// </summary>
        internal static string OverviewTableFieldList_is_incorrectly_defined_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("OverviewTableFieldList_is_incorrectly_defined_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OverviewTableFieldList is not predefined in the DB for this group..
        /// </summary>
        internal static string OverviewTableFieldList_is_not_predefined_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("OverviewTableFieldList_is_not_predefined_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Parameters were converted.
        /// </summary>
        internal static string Parameters_were_converted {
            get {
                return ResourceManager.GetString("Parameters_were_converted", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Parameters were read.
        /// </summary>
        internal static string Parameters_were_read {
            get {
                return ResourceManager.GetString("Parameters_were_read", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Plausibility error!.
        /// </summary>
        internal static string Plausibility_error_ {
            get {
                return ResourceManager.GetString("Plausibility_error_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please check the connection..
        /// </summary>
        internal static string Please_check_the_connection_ {
            get {
                return ResourceManager.GetString("Please_check_the_connection_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please contact ZALLENIX and write the ident number {0} to the email address service@support.example..
        /// </summary>
        internal static string Please_contact_ZALLENIX_and_write_the_ident_number__0__to_the_email_address_service_west_BrateVan_com_ {
            get {
                return ResourceManager.GetString("Please_contact_ZALLENIX_and_write_the_ident_number__0__to_the_email_address_service_west_BrateVan_com_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please correct it before writing!.
        /// </summary>
        internal static string Please_correct_it_before_writing_ {
            get {
                return ResourceManager.GetString("Please_correct_it_before_writing_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please correct the warning or the warnings before clicking OK..
        /// </summary>
        internal static string Please_correct_the_warning_or_the_warnings_before_clicking_OK_ {
            get {
                return ResourceManager.GetString("Please_correct_the_warning_or_the_warnings_before_clicking_OK_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please enter a valid value..
        /// </summary>
        internal static string Please_enter_a_valid_value_ {
            get {
                return ResourceManager.GetString("Please_enter_a_valid_value_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please enter your expected value in the text field above..
        /// </summary>
        internal static string Please_enter_your_expected_value_in_the_text_field_above_ {
            get {
                return ResourceManager.GetString("Please_enter_your_expected_value_in_the_text_field_above_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please input the Host (IP:Port)..
        /// </summary>
        internal static string Please_input_the_Host__IP__Port__ {
            get {
                return ResourceManager.GetString("Please_input_the_Host__IP__Port__", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please input the serial number..
        /// </summary>
        internal static string Please_input_the_serial_number_ {
            get {
                return ResourceManager.GetString("Please_input_the_serial_number_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please make sure to renew your license in time..
        /// </summary>
        internal static string Please_make_sure_to_renew_your_license_in_time_ {
            get {
                return ResourceManager.GetString("Please_make_sure_to_renew_your_license_in_time_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Please select the material number..
        /// </summary>
        internal static string Please_select_the_material_number_ {
            get {
                return ResourceManager.GetString("Please_select_the_material_number_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Press button #1.
        /// </summary>
        internal static string Press_button__1 {
            get {
                return ResourceManager.GetString("Press_button__1", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Press button #2.
        /// </summary>
        internal static string Press_button__2 {
            get {
                return ResourceManager.GetString("Press_button__2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Read calibration value.
        /// </summary>
        internal static string Read_calibration_value {
            get {
                return ResourceManager.GetString("Read_calibration_value", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Repeat measurement with OK..
        /// </summary>
        internal static string Repeat_measurement_with_OK_ {
            get {
                return ResourceManager.GetString("Repeat_measurement_with_OK_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Retry?.
        /// </summary>
        internal static string Retry_ {
            get {
                return ResourceManager.GetString("Retry_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Servo errors were cleared.
        /// </summary>
        internal static string Servo_errors_were_cleared {
            get {
                return ResourceManager.GetString("Servo_errors_were_cleared", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Servo has errors: {0}.
        /// </summary>
        internal static string Servo_has_errors___0_ {
            get {
                return ResourceManager.GetString("Servo_has_errors___0_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SetDefaultOnlyIfEmptyFieldList is incorrectly defined in the DB for this group..
        /// </summary>
        internal static string SetDefaultOnlyIfEmptyFieldList_is_incorrectly_defined_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("SetDefaultOnlyIfEmptyFieldList_is_incorrectly_defined_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SetDefaultOnlyIfEmptyFieldList is not predefined in the DB for this group..
        /// </summary>
        internal static string SetDefaultOnlyIfEmptyFieldList_is_not_predefined_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("SetDefaultOnlyIfEmptyFieldList_is_not_predefined_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Source: ident no. {0}.
        /// </summary>
        internal static string Source__ident_no___0_ {
            get {
                return ResourceManager.GetString("Source__ident_no___0_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Source: serial no. {0}.
        /// </summary>
        internal static string Source__serial_no___0_ {
            get {
                return ResourceManager.GetString("Source__serial_no___0_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SpecialFunctionFieldList is incompletely defined in the DB for this group..
        /// </summary>
        internal static string SpecialFunctionFieldList_is_incompletely_defined_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("SpecialFunctionFieldList_is_incompletely_defined_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SpecialFunctionFieldList is incorrectly defined in the DB for this group..
        /// </summary>
        internal static string SpecialFunctionFieldList_is_incorrectly_defined_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("SpecialFunctionFieldList_is_incorrectly_defined_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SpecialFunctionFieldList is not predefined in the DB for this group..
        /// </summary>
        internal static string SpecialFunctionFieldList_is_not_predefined_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("SpecialFunctionFieldList_is_not_predefined_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Start calibration.
        /// </summary>
        internal static string Start_calibration {
            get {
                return ResourceManager.GetString("Start_calibration", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Start switch -&gt; final position.
        /// </summary>
        internal static string Start_switch_____final_position {
            get {
                return ResourceManager.GetString("Start_switch_____final_position", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Start switch -&gt; middle position.
        /// </summary>
        internal static string Start_switch_____middle_position {
            get {
                return ResourceManager.GetString("Start_switch_____middle_position", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Start switch -&gt; zero position.
        /// </summary>
        internal static string Start_switch_____zero_position {
            get {
                return ResourceManager.GetString("Start_switch_____zero_position", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The assigned data was unsuccessfully written to the DB..
        /// </summary>
        internal static string The_assigned_data_was_unsuccessfully_written_to_the_DB_ {
            get {
                return ResourceManager.GetString("The_assigned_data_was_unsuccessfully_written_to_the_DB_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The data of the source device will not be written to the DB..
        /// </summary>
        internal static string The_data_of_the_source_device_will_not_be_written_to_the_DB_ {
            get {
                return ResourceManager.GetString("The_data_of_the_source_device_will_not_be_written_to_the_DB_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The field number of the ident number cannot be found in the SpecialFunctionFieldList in the DB for this group..
        /// </summary>
        internal static string The_field_number_of_the_ident_number_cannot_be_found_in_the_SpecialFunctionFieldList_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("The_field_number_of_the_ident_number_cannot_be_found_in_the_SpecialFunctionFieldList_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The field number of the ident number is not predefined in the SpecialFunctionFieldList in the DB for this group..
        /// </summary>
        internal static string The_field_number_of_the_ident_number_is_not_predefined_in_the_SpecialFunctionFieldList_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("The_field_number_of_the_ident_number_is_not_predefined_in_the_SpecialFunctionFieldList_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The field number of the serial number cannot be found in the SpecialFunctionFieldList in the DB for this group..
        /// </summary>
        internal static string The_field_number_of_the_serial_number_cannot_be_found_in_the_SpecialFunctionFieldList_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("The_field_number_of_the_serial_number_cannot_be_found_in_the_SpecialFunctionFieldList_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The field number of the serial number is not predefined in the SpecialFunctionFieldList in the DB for this group..
        /// </summary>
        internal static string The_field_number_of_the_serial_number_is_not_predefined_in_the_SpecialFunctionFieldList_in_the_DB_for_this_group_ {
            get {
                return ResourceManager.GetString("The_field_number_of_the_serial_number_is_not_predefined_in_the_SpecialFunctionFieldList_in_the_DB_for_this_group_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The material number cannot be found..
        /// </summary>
        internal static string The_material_number_cannot_be_found_ {
            get {
                return ResourceManager.GetString("The_material_number_cannot_be_found_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The material number is not available..
        /// </summary>
        internal static string The_material_number_is_not_available_ {
            get {
                return ResourceManager.GetString("The_material_number_is_not_available_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The measured value is invalid..
        /// </summary>
        internal static string The_measured_value_is_invalid_ {
            get {
                return ResourceManager.GetString("The_measured_value_is_invalid_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The measurement will be repeated from the beginning..
        /// </summary>
        internal static string The_measurement_will_be_repeated_from_the_beginning_ {
            get {
                return ResourceManager.GetString("The_measurement_will_be_repeated_from_the_beginning_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The program is already open!.
        /// </summary>
        internal static string The_program_is_already_open_ {
            get {
                return ResourceManager.GetString("The_program_is_already_open_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The selected COM port.
        /// </summary>
        internal static string The_selected_COM {
            get {
                return ResourceManager.GetString("The_selected_COM", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The serial number is not available..
        /// </summary>
        internal static string The_serial_number_is_not_available_ {
            get {
                return ResourceManager.GetString("The_serial_number_is_not_available_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The source and target device have the same serial number, or they have different ident numbers..
        /// </summary>
        internal static string The_source_and_target_device_have_the_same_serial_number__or_they_have_different_ident_numbers_ {
            get {
                return ResourceManager.GetString("The_source_and_target_device_have_the_same_serial_number__or_they_have_different_ident_numbers_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The source device and target device are not the same..
        /// </summary>
        internal static string The_source_device_and_target_device_are_not_the_same_ {
            get {
                return ResourceManager.GetString("The_source_device_and_target_device_are_not_the_same_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The tool has been exchanged. Calibration failed..
        /// </summary>
        internal static string The_tool_has_been_exchanged__Calibration_failed_ {
            get {
                return ResourceManager.GetString("The_tool_has_been_exchanged__Calibration_failed_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The tool has been exchanged. Calibration is canceled..
        /// </summary>
        internal static string The_tool_has_been_exchanged__Calibration_is_canceled_ {
            get {
                return ResourceManager.GetString("The_tool_has_been_exchanged__Calibration_is_canceled_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The type of the parameter with field nr. {0}, which is defined in the LdrcResetFieldList, is not implemented in the software..
        /// </summary>
        internal static string The_type_of_the_parameter_with_field_nr___0__which_is_defined_in_the_LdrcResetFieldList_is_not_implemented_in_the_software_ {
            get {
                return ResourceManager.GetString("The_type_of_the_parameter_with_field_nr___0__which_is_defined_in_the_LdrcResetFieldList_is_not_implemented_in_the_software_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to This communication protocol defined in the DB for this group cannot be recognized..
        /// </summary>
        internal static string This_communication_protocol_defined_in_the_DB_for_this_group_cannot_be_recognized_ {
            get {
                return ResourceManager.GetString("This_communication_protocol_defined_in_the_DB_for_this_group_cannot_be_recognized_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to This data type defined in the DataFieldDefinitionAsync for this group cannot be recognized..
        /// </summary>
        internal static string This_data_type_defined_in_the_DataFieldDefinitionAsync_for_this_group_cannot_be_recognized_ {
            get {
                return ResourceManager.GetString("This_data_type_defined_in_the_DataFieldDefinitionAsync_for_this_group_cannot_be_recognized_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to This port is occupied by other software..
        /// </summary>
        internal static string This_port_is_occupied_by_other_software_ {
            get {
                return ResourceManager.GetString("This_port_is_occupied_by_other_software_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to This selected COM port is no longer available..
        /// </summary>
        internal static string This_selected_COM_port_is_no_longer_available_ {
            get {
                return ResourceManager.GetString("This_selected_COM_port_is_no_longer_available_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to This selected file has errors..
        /// </summary>
        internal static string This_selected_file_has_errors_ {
            get {
                return ResourceManager.GetString("This_selected_file_has_errors_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to This tool is not initialized. Please do the initialization before calibration..
        /// </summary>
        internal static string This_tool_is_not_initialized__Please_do_the_initialization_before_Calibration_ {
            get {
                return ResourceManager.GetString("This_tool_is_not_initialized__Please_do_the_initialization_before_Calibration_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Title.
        /// </summary>
        internal static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unable to clear servo errors.
        /// </summary>
        internal static string Unable_to_clear_servo_errors {
            get {
                return ResourceManager.GetString("Unable_to_clear_servo_errors", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unable to connect to Host {0}, port {1}.
        /// </summary>
        internal static string Unable_to_connect_to_Host__0___port__1_ {
            get {
                return ResourceManager.GetString("Unable_to_connect_to_Host__0___port__1_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unable to convert parameters.
        /// </summary>
        internal static string Unable_to_convert_parameters {
            get {
                return ResourceManager.GetString("Unable_to_convert_parameters", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unable to initialize EEPROM.
        /// </summary>
        internal static string Unable_to_initialize_EEPROM {
            get {
                return ResourceManager.GetString("Unable_to_initialize_EEPROM", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unable to load default servo parameters.
        /// </summary>
        internal static string Unable_to_load_default_servo_parameters {
            get {
                return ResourceManager.GetString("Unable_to_load_default_servo_parameters", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Unable to read parameters.
        /// </summary>
        internal static string Unable_to_read_parameters {
            get {
                return ResourceManager.GetString("Unable_to_read_parameters", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to User "{0}" is not authorized to use this application. Please contact ZALLENIX for permission. Please write the user name to the email address service@support.example to get permission..
        /// </summary>
        internal static string User___0___is_not_authorized_to_use_this_application__Please_contact_ZALLENIX_for_permission__Please_write_the_username_to_the_email_address_service_west_BrateVan_com_to_get_permission_ {
            get {
                return ResourceManager.GetString("User___0___is_not_authorized_to_use_this_application__Please_contact_ZALLENIX_for_permission__Please_write_the_username_to_the_email_address_service_west_BrateVan_com_to_get_permission_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Validation error.
        /// </summary>
        internal static string Validation_error {
            get {
                return ResourceManager.GetString("Validation_error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Value.
        /// </summary>
        internal static string Value {
            get {
                return ResourceManager.GetString("Value", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Verification of the written data failed!.
        /// </summary>
        internal static string Verification_of_the_written_data_failed_ {
            get {
                return ResourceManager.GetString("Verification_of_the_written_data_failed_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Verify EEPROM.
        /// </summary>
        internal static string Verify_EEPROM {
            get {
                return ResourceManager.GetString("Verify_EEPROM", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Wait for starting....
        /// </summary>
        internal static string Wait_for_starting___ {
            get {
                return ResourceManager.GetString("Wait_for_starting___", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Writing is not allowed!.
        /// </summary>
        internal static string Writing_is_not_allowed_ {
            get {
                return ResourceManager.GetString("Writing_is_not_allowed_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Written successfully!.
        /// </summary>
        internal static string Written_successfully_ {
            get {
                return ResourceManager.GetString("Written_successfully_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} will expire on {1}..
        /// </summary>
        internal static string _0__will_expire_on__1__ {
            get {
                return ResourceManager.GetString("_0__will_expire_on__1__", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to &amp;Read Source Tool Memory.
        /// </summary>
        internal static string _Read_Source_Tool_Memory {
            get {
                return ResourceManager.GetString("_Read_Source_Tool_Memory", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to &amp;Read Target Tool Memory.
        /// </summary>
        internal static string _Read_Target_Tool_Memory {
            get {
                return ResourceManager.GetString("_Read_Target_Tool_Memory", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to (...EA/ES... Tool).
        /// </summary>
        internal static string _____EA_ES____Tool_ {
            get {
                return ResourceManager.GetString("_____EA_ES____Tool_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to (...EP... Tool).
        /// </summary>
        internal static string _____EP____Tool_ {
            get {
                return ResourceManager.GetString("_____EP____Tool_", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to is no longer available..
        /// </summary>
        internal static string is_no_longer_available_ {
            get {
                return ResourceManager.GetString("is_no_longer_available_", resourceCulture);
            }
        }
    }
}
