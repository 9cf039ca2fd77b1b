/*
 * Builds fixed lists of DataFieldDefinition entries that describe trigger and push-button
 * calibration values. Two private helpers create an Int32 field on either the "switch" or the
 * "adc" chip, with ItemNr equal to ValueID, MemoryAddress 0, an empty ValidationRegEx and the
 * optional attributes left null. Each public Create method builds and returns a new list, so a
 * caller can change its copy without affecting later calls. The class holds no state, so any
 * instance returns the same content.
 */
using System.Collections.Generic;
using TransducerLib.Models;

namespace ToolServiceInterface
{
    internal class TriggerCaliDefinitions
    {
        /// <summary>
        /// Adds an Int32 field on the "switch" chip, using valueId as both ValueID and ItemNr.
        /// </summary>
        private void AddSwitchDef(List<DataFieldDefinition> apiResult, int valueId, string name)
        {
            var dataFieldDefinition = new DataFieldDefinition
            {
                ValueID = valueId,
                Chip = "switch",
                CopyToNew = null,
                DataLength = null,
                DataType = TrdMemoryDataType.Int32,
                GroupNr = null,
                ItemNr = valueId,
                KeepInRepairMode = null,
                MemoryAddress = 0,
                UserLevel = null,
                ValidationRegEx = "",
                ValueName = name
            };
            apiResult.Add(dataFieldDefinition);
        }

        /// <summary>
        /// Same shape as AddSwitchDef except for the chip name; adc ids 0 and 3 are also used on
        /// the switch chip, so ValueID alone does not tell entries apart across chips.
        /// </summary>
        private void AddAdcDef(List<DataFieldDefinition> apiResult, int valueId, string name)
        {
            var dataFieldDefinition = new DataFieldDefinition
            {
                ValueID = valueId,
                Chip = "adc",
                CopyToNew = null,
                DataLength = null,
                DataType = TrdMemoryDataType.Int32,
                GroupNr = null,
                ItemNr = valueId,
                KeepInRepairMode = null,
                MemoryAddress = 0,
                UserLevel = null,
                ValidationRegEx = "",
                ValueName = name
            };
            apiResult.Add(dataFieldDefinition);
        }

        public List<DataFieldDefinition> CreateButtonStateDef()
        {
            var returnVal = new List<DataFieldDefinition>();

            // Ids 0 and 31 are not adjacent; ItemNr copies each of them unchanged.
            AddSwitchDef(returnVal, 0, "Button stable time");
            AddSwitchDef(returnVal, 31, "Buttons state");
            return returnVal;
        }

        public List<DataFieldDefinition> CreateSwitchLimitDef()
        {
            var returnVal = new List<DataFieldDefinition>();

            // Each Start input has six limits (min and max for released, middle and pressed),
            // numbered 15–20 and 21–26; the push buttons have four each, with no middle state,
            // numbered 3–6 and 7–10, and are added after the starts, so the list is not in ValueID
            // order.
            AddSwitchDef(returnVal, 15, "Start 1 min released");
            AddSwitchDef(returnVal, 16, "Start 1 max released");
            AddSwitchDef(returnVal, 17, "Start 1 min middle");
            AddSwitchDef(returnVal, 18, "Start 1 max middle");
            AddSwitchDef(returnVal, 19, "Start 1 min pressed");
            AddSwitchDef(returnVal, 20, "Start 1 max pressed");
            AddSwitchDef(returnVal, 21, "Start 2 min released");
            AddSwitchDef(returnVal, 22, "Start 2 max released");
            AddSwitchDef(returnVal, 23, "Start 2 min middle");
            AddSwitchDef(returnVal, 24, "Start 2 max middle");
            AddSwitchDef(returnVal, 25, "Start 2 min pressed");
            AddSwitchDef(returnVal, 26, "Start 2 max pressed");
            AddSwitchDef(returnVal, 3, "Push button 1 min released");
            AddSwitchDef(returnVal, 4, "Push button 1 max released");
            AddSwitchDef(returnVal, 5, "Push button 1 min pressed");
            AddSwitchDef(returnVal, 6, "Push button 1 max pressed");
            AddSwitchDef(returnVal, 7, "Push button 2 min released");
            AddSwitchDef(returnVal, 8, "Push button 2 max released");
            AddSwitchDef(returnVal, 9, "Push button 2 min pressed");
            AddSwitchDef(returnVal, 10, "Push button 2 max pressed");
            return returnVal;
        }

        public List<DataFieldDefinition> CreateTriggerDef()
        {
            var returnVal = new List<DataFieldDefinition>();

            // Only the two Start inputs are here; the push-button adc channels 2 and 3 each get
            // their own single-entry list below.
            AddAdcDef(returnVal, 0, "Start 1 adc");
            AddAdcDef(returnVal, 1, "Start 2 adc");
            return returnVal;
        }


        public List<DataFieldDefinition> CreateButton1Def()
        {
            var returnVal = new List<DataFieldDefinition>();
            // Returns a one-entry list for adc channel 2.
            AddAdcDef(returnVal, 2, "Push button 1 adc");
            return returnVal;
        }

        public List<DataFieldDefinition> CreateButton2Def()
        {
            var returnVal = new List<DataFieldDefinition>();
            // Returns a one-entry list for adc channel 3.
            AddAdcDef(returnVal, 3, "Push button 2 adc");
            return returnVal;
        }
    }
}
