/*
 * Keeps parsed game content in static state. LoadContent parses the text into a ContentParser and
 * sets Downloaded, and the Units, Powers and Passives properties read that parser's dictionaries.
 */
using System;
using System.Collections.Generic;
using Common;
using Messages;
using Lanes;
using ServiceMessages;
using System.Xml.Serialization;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.Runtime;
using UnityEngine;
using System.Xml.Schema;
using Int64 = System.Int64;

namespace Lanes
{
	class CoreContent : MonoBehaviour {
		public static string ContentBucket = "dorrinia.lanes.content.prod";

		static ContentParser contentParser;
		/// <summary>
		/// Until LoadContent runs, contentParser is null and these getters throw
		/// NullReferenceException.
		/// </summary>
		public static Dictionary<string, UnitDescription> Units { get { return contentParser.units; } }
		public static Dictionary<string, UnitPower> Powers { get { return contentParser.powers; } }
		public static Dictionary<string, PassivePower> Passives { get { return contentParser.passives; } }
		public static bool Downloaded { get; private set; }
		public static ContentParser ContentParser { get { return contentParser; } }

		public static void LoadContent(string text) {
			contentParser = new ContentParser(text);
			Downloaded = true;
		}

		/// <summary>
		/// Only clears the flag; the last parser stays, so its dictionaries remain readable.
		/// </summary>
		public static void Invalidate() {
			Downloaded = false;
		}
	}
}
