/*
 * Holds the settings of a build post-processing step that generates rule sets: which assemblies to
 * consider, how verbose the rules are and how errors are reported, with a fixed text returned as
 * its compatibility warning.
 */
using System.Collections.Generic;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Reflection;

using UnityEditor;
using UnityEngine;

namespace BuildPostProcessors
{
	public class AutomaticObfuscarRules : BuildPostProcessorBase
	{
		/// <summary>
		/// Public and not readonly, so reassigning it changes what CompatibilityWarning returns for
		/// every instance.
		/// </summary>
		public static string OBFUSCAR_STEP_NOT_COMPATIBLE_WITH_WEBPLAYER = "Automatic Obfuscar rule set generation is not compatible with Webplayer target";
		public override string CompatibilityWarning
		{
			get { return OBFUSCAR_STEP_NOT_COMPATIBLE_WITH_WEBPLAYER; }
		}
		
		public ERulesVerbosityLevel RulesVerbosityLevel = ERulesVerbosityLevel.Minimum;
		
		public enum ERulesVerbosityLevel
		{
			Minimum = 0,
			Export_type_by_namespace_skips_as_comments = 1,
		}
		
		/// <summary>
		/// Read together with AssemblyList; by default only the listed Assembly-CSharp is selected.
		/// </summary>
		public EAssemblyTreatMode HowToTreatAssembliesInTheList = EAssemblyTreatMode.Process_only_the_listed;
		public List<string> AssemblyList = new List<string>() { "Assembly-CSharp" };
		
		public enum EAssemblyTreatMode
		{
			Process_all_assemblies = 0,
			Process_only_the_listed = 1,
			Exclude_the_listed = 2,
		}
		
		public EErrorsLevel ErrorsLevel = EErrorsLevel.Obfuscated_XML_entries;
		
		public enum EErrorsLevel
		{
			Silent = 0,
			Serializable_error = 1,
			Missing_Mono_error = 2,
			Obfuscated_attribute_error = 3,
			Obfuscated_XML_entries = 4,
		}
	}
}
