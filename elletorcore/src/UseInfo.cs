/*
 * Collects usage records in two static lists and posts them to the "uses/list" endpoint. Each Add
 * method appends one record. Tool uses carry a code and go to the tool list, while family,
 * template, pump, pressurizer and group uses carry a resource id and share the resource list. Each
 * post method sends its list only when it is non-empty and puts a new list in its place after the
 * post completes. Exceptions are swallowed, so a failed post keeps the records for a later
 * attempt.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace elletor.core
{
    public class UseInfo
    {

        public static List<UseInfoPost> UseInfoList { get; set; } = new List<UseInfoPost>();
        public static List<UseInfoPost> ToolUseInfoList { get; set; } = new List<UseInfoPost>();

        /// <summary>
        /// Posts the collected resource use info items and clears the list
        /// </summary>
        public static async void PostItemsUse(Autodesk.Revit.DB.Document doc)
        {
            try
            {
                if (UseInfoList.Count > 0)
                {
                    await Api.PostNoWarning<HttpResponseMessage>("uses/list", UseInfoList);
                    UseInfoList = new List<UseInfoPost>();
                }
            }
            catch
            {
                //pass
            }
        }

        /// <summary>
        /// Posts the collected tool use info items and clears the list
        /// </summary>
        public static async void PostToolItemsUse(Autodesk.Revit.DB.Document doc)
        {
            try
            {
                if (ToolUseInfoList.Count > 0)
                {
                    // Both lists go to the same endpoint, where each record's Type field tells
                    // tool records from resource records.
                    await Api.PostNoWarning<HttpResponseMessage>("uses/list", ToolUseInfoList);
                    ToolUseInfoList = new List<UseInfoPost>();
                }
            }
            catch
            {
                //pass
            }
        }

        public static void AddToolUseInfo(string toolCode)
        {
            // ToString gives the enum member's name as the type, so UseType.tool becomes "tool".
            // ResourceId stays 0 for tool records.
            UseInfoPost useInfo = new UseInfoPost
            {
                Type = UseType.tool.ToString(),
                Code = toolCode
            };
            ToolUseInfoList.Add(useInfo);
        }

        public static void AddFamilyUseInfo(int id)
        {
            // Code stays null for resource records, and ProjectId is read from ProjectInfo
            // whenever the record is serialized.
            UseInfoPost useInfo = new UseInfoPost
            {
                Type = UseType.family.ToString(),
                ResourceId = id
            };
            UseInfoList.Add(useInfo);
        }

        public static void AddTemplateUseInfo(int id)
        {
            UseInfoPost useInfo = new UseInfoPost
            {
                Type = UseType.template.ToString(),
                ResourceId = id
            };
            UseInfoList.Add(useInfo);
        }

        public static void AddPumpUseInfo(int id)
        {
            UseInfoPost useInfo = new UseInfoPost
            {
                Type = UseType.pump.ToString(),
                ResourceId = id
            };
            UseInfoList.Add(useInfo);
        }

        public static void AddPressurizerUseInfo(int id)
        {
            UseInfoPost useInfo = new UseInfoPost
            {
                Type = UseType.pressurizer.ToString(),
                ResourceId = id
            };
            UseInfoList.Add(useInfo);
        }

        public static void AddGroupUseInfo(int id)
        {
            UseInfoPost useInfo = new UseInfoPost
            {
                Type = UseType.group.ToString(),
                ResourceId = id
            };
            UseInfoList.Add(useInfo);
        }
    }
}
