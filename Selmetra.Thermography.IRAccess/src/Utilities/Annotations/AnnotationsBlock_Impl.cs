/*
 * Loads annotation categories from XML into Annotation_Impl objects keyed by unique name, and
 * writes them back out as XML. Input goes through InitFromXml. A string is first parsed into an
 * XmlDocument. A legacy layout with name and select child elements is rewritten into the attribute
 * layout and reloaded, and the attribute layout is then read category by category. A successful
 * load keeps the document; ToOriginalXml returns it, and ToXml needs it before writing any
 * category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Selmetra.Thermography.IRAccess.Utilities.Annotations
{
	public class AnnotationsBlock_Impl : IRAnnotationsBlock
	{
		private object _annotatedObject;
		private IR_OBJECT_TYPE _annotatedObjectType = IR_OBJECT_TYPE.UNKNOWN;
		private Dictionary<string, Annotation_Impl> _annotations;
		private int[] _annotationsIterators;
		private bool _dirtyFlag;
		/// <summary>
		/// Set only when a standard-layout load completes; for legacy input it holds the rewritten
		/// document rather than the one passed in.
		/// </summary>
		private XmlDocument _originalData;

		public AnnotationsBlock_Impl(Object annotatedObject, IR_OBJECT_TYPE annotatedObjectType, string selectedAnnotationsBlockXML)
		{
			_annotatedObject = annotatedObject;
			_annotatedObjectType = annotatedObjectType;
			if (!string.IsNullOrEmpty(selectedAnnotationsBlockXML))
			{
				InitFromXml(selectedAnnotationsBlockXML, true);
			}
		}

		public AnnotationsBlock_Impl(Object annotatedObject, IR_OBJECT_TYPE annotatedObjectType, XmlDocument doc)
		{
			_annotatedObject = annotatedObject;
			_annotatedObjectType = annotatedObjectType;
			if (null != doc)
			{
				InitFromXml(doc, true);
			}
		}

		#region IRAnnotationBlock members...
		public Object AnnotatedIRObject
		{
			get
			{
				return _annotatedObject;
			}
		}
		public IR_OBJECT_TYPE AnnotatedIRObjectType
		{
			get
			{
				return _annotatedObjectType;
			}
		}
		/// <summary>
		/// Every loaded annotation counts as selected here, so this is true whenever at least one
		/// category exists.
		/// </summary>
		public bool HasSelectedAnnotations
		{
			get
			{
				return _annotations != null && _annotations.Count > 0;
			}
		}

		public int AnnotationsCount
		{
			get
			{
				if (_annotations != null)
				{
					return _annotations.Count;
				}
				return 0;
			}
		}

		public IRAnnotation GetAnnotationByIndex(int index)
		{
			// Position follows the dictionary's enumeration of keys, which are the suffixed lookup
			// names.
			if ((_annotations != null) && (_annotations.Count > index))
			{
				return _annotations.ElementAt(index).Value;
			}
			return null;
		}

		public IRAnnotation GetAnnotationByName(string annotationName)
		{
			Annotation_Impl anImpl = null;
			if (_annotations != null && annotationName != null)
			{
				_annotations.TryGetValue(annotationName, out anImpl);
			}
			if (anImpl != null)
			{
				return anImpl;
			}
			return null;
		}

		public IRAnnotation GetFirstSelectedAnnotation()
		{
			return null;
		}

		public IRAnnotation GetNextSelectedAnnotation()
		{
			return null;
		}

		public IRAnnotation GetFirstUnselectedAnnotation()
		{
			return null;
		}

		public IRAnnotation GetNextUnselectedAnnotation()
		{
			return null;
		}

		public IRAnnotation CreateAnnotation(string annotationName, IR_ANNOTATION_TYPE annotationType)
		{
			return null;
		}

		public void DeleteAnnotation(IRAnnotation irAnnotation)
		{
		}

		public bool DeleteAnnotationByName(string irAnnotationName)
		{
			return false;
		}

		/// <summary>
		/// Replaces the dictionary rather than clearing it, and marks the block as changed. The
		/// kept document is left as it was, so ToXml still writes the now empty category list.
		/// </summary>
		public int DeleteAllAnnotations()
		{
			_annotations = new Dictionary<string, Annotation_Impl>();
			_dirtyFlag = true;
			return 0;
		}

		/// <summary>
		/// Returns 0 on success and -1 when the string cannot be parsed or loaded; any exception,
		/// including one from a null string, is swallowed.
		/// </summary>
		public int InitFromXml(string xml, bool treatFoundAnnotationsAsSelected)
		{
			try
			{
				XmlDocument tmp = new XmlDocument();
				// With no resolver, the parser fetches no external resources, such as DTDs, that
				// the input refers to.
				tmp.XmlResolver = null;
				// A declaration is prepended only when the exact text xml version="1.0" is absent.
				if (!xml.Contains("xml version=\"1.0\""))
				{
					xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" + xml;
				}
				tmp.LoadXml(xml);
				return InitFromXml(tmp, treatFoundAnnotationsAsSelected);
			}
			catch (Exception)
			{
			}
			return -1;
		}

		private bool IsOldSchoolFlexCamType(XmlDocument doc)
		{
			// A match on either path is enough: one anncat with a name child marks the whole
			// document as legacy.
			string[] validationSet = { "/annotations/anncat/name", "/annotations/anncat/select" };
			foreach (string xpath in validationSet)
			{
				var results = doc.SelectNodes(xpath);

				if ((null != results) && (results.Count > 0))
				{
					return true;
				}
			}
			return false;
		}

		public int InitFromXml(XmlDocument doc, bool treatFoundAnnotationsAsSelected)
		{
			// The dictionary is replaced at the start of every load, so a failed load leaves only
			// the categories read before the failure.
			_annotations = new Dictionary<string, Annotation_Impl>();
			var searchAnnotCatXPath = "/annotations/anncat";

			// Legacy input is rewritten into the attribute layout and then loaded as the standard
			// layout.
			if (IsOldSchoolFlexCamType(doc))
			{
				var newDoc = new XmlDocument();
				var newRootNode = newDoc.CreateNode(XmlNodeType.Element, "annotations", string.Empty);
				newDoc.AppendChild(newRootNode);

				var anncatNodes = doc.SelectNodes(searchAnnotCatXPath);
				// Each legacy category becomes an anncat element with name and type attributes,
				// and its it children are copied by inner XML. Only the first name and select
				// child are read; a missing one yields an empty attribute.
				foreach (XmlNode n in anncatNodes)
				{
					var nameXPath = @"./name";
					var typeXPath = @"./select";
					var searchXPath = @"./it";
					var nameNodes = n.SelectNodes(nameXPath);
					var typeNodes = n.SelectNodes(typeXPath);
					var itNodes = n.SelectNodes(searchXPath);

					var aName = string.Empty;
					var aType = string.Empty;
					foreach (var pNode in nameNodes)
					{
						aName = (pNode as XmlNode).InnerText;
						break; // should only ever be one instance of this node type...
					}
					foreach (var pNode in typeNodes)
					{
						aType = (pNode as XmlNode).InnerText;
						break; // should only ever be one instance of this node type...
					}
					var tmpAnnotNode = newDoc.CreateNode(XmlNodeType.Element, "anncat", string.Empty);
					var nameAttrib = newDoc.CreateAttribute("name");
					nameAttrib.Value = aName; tmpAnnotNode.Attributes.Append(nameAttrib);
					var typeAttrib = newDoc.CreateAttribute("type");
					typeAttrib.Value = aType; tmpAnnotNode.Attributes.Append(typeAttrib);
					newRootNode.AppendChild(tmpAnnotNode);

					foreach (var childNode in itNodes)
					{
						var newChildNode = newDoc.CreateNode(XmlNodeType.Element, "it", string.Empty);
						newChildNode.InnerXml = (childNode as XmlNode).InnerXml;
						tmpAnnotNode.AppendChild(newChildNode);
					}
				}
				// The rewritten document has only attribute-style anncat elements with it
				// children, so the legacy check fails on this second pass and the recursion stops
				// after one level.
				return InitFromXml(newDoc, treatFoundAnnotationsAsSelected);
			}
			else  // this is more of a standard case...
			{
				try
				{
					var annotationCategories = doc.SelectNodes(searchAnnotCatXPath);
					foreach (XmlNode anncat in annotationCategories)
					{
						// An anncat lacking a name or type attribute gives a null attribute here;
						// the resulting exception is caught below and the load returns -1.
						var name = anncat.Attributes["name"].Value;
						var type = anncat.Attributes["type"].Value;
						Annotation_Impl impl = new Annotation_Impl(name, type);
						int iter = 1;
						string lookupName = name;
						// Duplicate category names get suffixes: three categories named "Roof" are
						// stored under "Roof", "Roof_1" and "Roof_2", while each Annotation_Impl
						// keeps the name "Roof".
						while (_annotations.ContainsKey(lookupName))
						{
							lookupName = name + "_" + iter.ToString();
							iter++;
						}
						_annotations.Add(lookupName, impl);
						var annotationValuesXPath = @"it";
						var annotationValues = anncat.SelectNodes(annotationValuesXPath);
						foreach (XmlNode annotVal in annotationValues)
						{
							// InnerText is kept, so entities are unescaped. ToXml writes the value
							// back through InnerText, which escapes it once.
							var val = annotVal.InnerText;
							// A value with no checked attribute gets the string "false"; attribute
							// text is kept as it is, not parsed.
							var check = "false";
							foreach (XmlAttribute attrib in annotVal.Attributes)
							{
								if (attrib.Name == "checked")
								{
									check = attrib.Value;
								}
							}
							impl.CreateAnnotationValue(val, check, true);
						}
					}
					this._originalData = doc;
					return 0;
				}
				catch { }
			}
			return -1;
		}

		public int MergeWith(IRAnnotationsBlock otherIRAnnotationBlock, bool mergeSelectedDataOnly)
		{
			return -1;
		}

		public string ToXml(bool includeSelectedAnnotationsOnly)
		{
			XmlDocument outputDoc = new XmlDocument();
			var rootNode = outputDoc.CreateNode(XmlNodeType.Element, "annotations", string.Empty);
			outputDoc.AppendChild(rootNode);
			// Without a kept document, as after a failed load or when no load has run, the output
			// is only an empty annotations root.
			if (_originalData != null)
			{
				foreach (Annotation_Impl astat in _annotations.Values)
				{
					var categoryNode = outputDoc.CreateNode(XmlNodeType.Element, "anncat", string.Empty);
					rootNode.AppendChild(categoryNode);
					XmlAttribute nameAttrib = outputDoc.CreateAttribute("name");
					nameAttrib.Value = astat.Name;
					categoryNode.Attributes.Append(nameAttrib);
					XmlAttribute typeAttrib = outputDoc.CreateAttribute("type");
					typeAttrib.Value = astat.Type;
					categoryNode.Attributes.Append(typeAttrib);
					// Each value becomes an it element whose text is escaped by InnerText and
					// whose checked attribute copies Checked.
					foreach (AnnotationValue_Impl aVal in astat.Values)
					{
						var valueNode = outputDoc.CreateNode(XmlNodeType.Element, "it", string.Empty);
						valueNode.InnerText = aVal.Value;
						categoryNode.AppendChild(valueNode);
						XmlAttribute checkedAttrib = outputDoc.CreateAttribute("checked");
						checkedAttrib.Value = aVal.Checked;
						valueNode.Attributes.Append(checkedAttrib);
					}
				}
			}
			return outputDoc.OuterXml;
		}

		public XmlDocument ToOriginalXml()
		{
			return _originalData;
		}
		#endregion

		private void ResetFirstNextIterators()
		{
			for (int i = 0; i < _annotationsIterators.Length; i++)
			{
				_annotationsIterators[i] = -1;
			}
		}

		private int GetFirstNextIteratorIndex(bool selectFlag, bool publicItfCall)
		{
			return -1;
		}

	}	// public class AnnotationsBlock_Impl : IRAnnotationBlock...
}
