// Stand-in for the maker's JSON library: the difference between two JSON values as a list of operations.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sytato.Utility.Json
{
	/// <summary>
	/// The difference between two JSON values: operations {"op":"set","path":[...],"value":...} and
	/// {"op":"remove","path":[...]}, where the path names object properties from the root (an empty path is the root).
	/// </summary>
	public sealed class JsonPatch
	{
		/// <summary>
		/// Creates the patch that turns before into after; objects are compared property by property, other values whole.
		/// </summary>
		public static JsonPatch Create(JToken before, JToken after)
		{
			var operations = new JArray();
			AddOperations(operations, new List<string>(), before, after);
			int afterByteCount = Encoding.UTF8.GetByteCount(after.ToString(Formatting.None));
			return new JsonPatch(operations, afterByteCount - Encoding.UTF8.GetByteCount(operations.ToString(Formatting.None)));
		}

		/// <summary>
		/// Reads a patch from its operations.
		/// </summary>
		public static JsonPatch FromJArray(JArray operations)
		{
			if (operations == null)
				throw new JsonPatchException("The patch has no operations.");
			return new JsonPatch(operations, null);
		}

		/// <summary>
		/// How many bytes the patch is smaller than the whole new value (null for a patch read with <see cref="FromJArray"/>).
		/// </summary>
		public int? ByteCountSaved { get; }

		/// <summary>
		/// The operations.
		/// </summary>
		public JArray ToJArray()
		{
			return (JArray) m_operations.DeepClone();
		}

		/// <summary>
		/// Applies the operations to the token (which may be replaced); throws <see cref="JsonPatchException"/> if
		/// one doesn't fit it.
		/// </summary>
		public void ApplyTo(ref JToken token)
		{
			foreach (JToken operationToken in m_operations)
			{
				var operation = operationToken as JObject;
				var path = operation?["path"] as JArray;
				string op = (string) operation?["op"];
				if (path == null || (op != "set" && op != "remove"))
					throw new JsonPatchException("Invalid patch operation: " + operationToken.ToString(Formatting.None));

				string[] names = path.Select(x => (string) x).ToArray();
				if (names.Length == 0)
				{
					if (op == "remove")
						throw new JsonPatchException("The root can't be removed.");
					token = operation["value"].DeepClone();
					continue;
				}

				JToken parent = token;
				foreach (string name in names.Take(names.Length - 1))
					parent = (parent as JObject)?[name];
				var parentObject = parent as JObject;
				if (parentObject == null)
					throw new JsonPatchException("The patch path doesn't exist: " + path.ToString(Formatting.None));

				string last = names[names.Length - 1];
				if (op == "set")
				{
					parentObject[last] = operation["value"].DeepClone();
				}
				else if (!parentObject.Remove(last))
				{
					throw new JsonPatchException("The patch removes a missing property: " + path.ToString(Formatting.None));
				}
			}
		}

		private JsonPatch(JArray operations, int? byteCountSaved)
		{
			m_operations = operations;
			ByteCountSaved = byteCountSaved;
		}

		private static void AddOperations(JArray operations, List<string> path, JToken before, JToken after)
		{
			var beforeObject = before as JObject;
			var afterObject = after as JObject;
			if (beforeObject == null || afterObject == null)
			{
				if (!JToken.DeepEquals(before, after))
					operations.Add(new JObject { ["op"] = "set", ["path"] = new JArray(path), ["value"] = after?.DeepClone() ?? JValue.CreateNull() });
				return;
			}

			foreach (JProperty property in beforeObject.Properties())
			{
				if (afterObject.Property(property.Name) == null)
					operations.Add(new JObject { ["op"] = "remove", ["path"] = new JArray(path.Concat(new[] { property.Name })) });
			}
			foreach (JProperty property in afterObject.Properties())
			{
				path.Add(property.Name);
				JProperty beforeProperty = beforeObject.Property(property.Name);
				if (beforeProperty == null)
					operations.Add(new JObject { ["op"] = "set", ["path"] = new JArray(path), ["value"] = property.Value.DeepClone() });
				else
					AddOperations(operations, path, beforeProperty.Value, property.Value);
				path.RemoveAt(path.Count - 1);
			}
		}

		readonly JArray m_operations;
	}
}
