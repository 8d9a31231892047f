/*
 * Converts between OptionalAttributes flags and attribute names: FromNames ORs a flag for each
 * recognised name, and ToNames lists the name of each non-None enum value set in the given flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace callaTix {
  public static class OptionNames {
      public static readonly Regex NUMBER_MATCHER = new Regex("^\\d+$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
      public const string NUMBER_REX = "^\\d+$";

      /// <summary>
      /// Null gives None and unknown names are skipped. Names like "12" or "12d" map to
      /// CustomAttributes, enum names match case-insensitively, and the three lowercase special
      /// names must match exactly.
      /// </summary>
      public static OptionalAttributes FromNames(ICollection<string> nameList) {
          var result = OptionalAttributes.None;
          if(nameList == null) {
              return result;
          }
          //some special cases
          foreach(var name in nameList) {
              //Skip custom attr names (all numbers or numbers followed by d)
              if(NUMBER_MATCHER.IsMatch(name) || (name.EndsWith("d", StringComparison.OrdinalIgnoreCase) && NUMBER_MATCHER.IsMatch(name.Substring(0, name.Length - 1)))) {
                  result |= OptionalAttributes.CustomAttributes;
              } else if(Enum.TryParse(name, true, out OptionalAttributes parsedPartAttr)) {
                  result |= parsedPartAttr;
              } else if(string.CompareOrdinal(name, "attachmentcount") == 0) {
                  result |= OptionalAttributes.AllowAttachmentCount;
              } else if(string.CompareOrdinal(name, "checkedoutstate") == 0) {
                  result |= OptionalAttributes.AllowCheckedOutState;
              } else if(string.CompareOrdinal(name, "acl") == 0) {
                  result |= OptionalAttributes.IncludeAcls;
              }
          }
          return result;
      }

      /// <summary>
      /// HasFlag is true when all of a value's bits are set, so a combined enum member is listed
      /// whenever every one of its bits is present.
      /// </summary>
      public static ICollection<string> ToNames(OptionalAttributes optAttrs) {
          var nameList = new List<string>();
          foreach(var optAttrName in Enum.GetValues(typeof(OptionalAttributes))) {
              if(optAttrs.HasFlag((OptionalAttributes)optAttrName) && ((OptionalAttributes)optAttrName)!=OptionalAttributes.None) {
                  nameList.Add(Enum.GetName(typeof(OptionalAttributes), optAttrName));
              }
          }
          // Members that share a value, such as DispNames and DisplayNames, are named once.
          return nameList.Distinct().ToList();
      }
  }
}
