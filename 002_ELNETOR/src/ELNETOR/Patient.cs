/*
 * Builds a data-entry XML document, a prtobjcts root holding prtobjct entries for protocol
 * questions that patient data could fill, from a protocol, a patient-details document, a
 * prepopulation map of XPath expressions and two XSLT stylesheets. ProcessDetails loads the inputs
 * and hands them to CreateDataEntryXml, which walks the protocol's questions and, for each one,
 * reads a single value, joins several values through a format string, maps a coded record to an
 * option value, or filters, sorts and trims a record set before writing it as a field or as table
 * rows. Status travels as an Acknowledge: most helpers write a failure into the object held by the
 * Acknowledgement property and return that same object, so one error stays visible to later checks
 * until a method that returns a new Acknowledge is assigned over it. That property is set inside
 * ProcessDetails before any helper reads it, so the helpers rely on running beneath that method.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using System.Globalization;
using LORVARA.Gateway.InterfaceTypes;

namespace ELNETOR
{
	/// <summary>
	/// Most methods report through the one Acknowledge stored behind the Acknowledgement property
	/// and return that same object, so a code set deep inside a helper is what the outer checks see
	/// next; two calls running at once on one instance would write into that same object.
	/// </summary>
	public class Patient
	{
		//PROPERTIES
		private Acknowledge m_objAck;
		#region "Constructors"
		public Patient()
		{
		}
		#endregion

		#region "Properties"
		/// <summary>
		/// The value is null until ProcessDetails stores the result of getPatientDetailsVersion
		/// here, and helpers such as Transform, GetAttributeValue and AppendAttribute read or write
		/// Acknowledgement.Code without creating the object, so they depend on that assignment
		/// having happened first. Assigning a fresh Acknowledge, as ProcessDetails and
		/// CreateDataEntryXml do, replaces any code left by earlier steps.
		/// </summary>
		public Acknowledge Acknowledgement
		{
			get { return m_objAck; }
			set { m_objAck = value; }
		}
		#endregion
		#region "Methods"
		/// <summary>
		/// Runs the whole build: read the patient-details version, derive the sort stylesheet path,
		/// load the five inputs, then hand them to CreateDataEntryXml. strProtocolXml and
		/// strPatientDetailsXml are XML text, while prepopulationXMLPath and filterXSLTPath are
		/// file paths. Each stage runs only while the shared code is still Success, so the first
		/// failure skips the rest and its code and detail are returned; DataEntryXml stays empty
		/// unless the build stage is reached.
		/// </summary>
		public Acknowledge ProcessDetails(string strProtocolXml, string strPatientDetailsXml,
			string applicationName, string prepopulationXMLPath, string filterXSLTPath, out string DataEntryXml)
		{
			string schemaVersion = "";
			string filterXSLTPath_sort = "";
			string filterSortXsltFilename = "";
			Acknowledge objAckTmp = new Acknowledge();

			DataEntryXml = "";
			XmlDocument protocolXml, filterSortStylesheetxml, prepopulationXml;
			XmlDocument filterStylesheetXml, patientDetailsXml;

			protocolXml = new XmlDocument();
			// With XmlResolver set to null, the two documents parsed from strings do not fetch
			// external DTDs or entities they reference; the documents loaded from paths keep the
			// default resolver.
			protocolXml.XmlResolver = null;
			filterStylesheetXml = new XmlDocument();
			patientDetailsXml = new XmlDocument();
			patientDetailsXml.XmlResolver = null;
			filterSortStylesheetxml = new XmlDocument();
			prepopulationXml = new XmlDocument();

			filterSortXsltFilename = filterXSLTPath;
			//1. Get the version number of the patient details xml file.
			Acknowledgement = getPatientDetailsVersion("PatientDetailsDocument",
                "SchemaVersion", strPatientDetailsXml, out schemaVersion);
			//2. Pass the filespaths to the supporting files that are required (prepopulation.xml, filter.xslt, and DataMapping.xml if there is one.
			if (Acknowledgement.Code == AcknowledgeCode.Success)
			{
				// The sort stylesheet path is made from the filter path by dropping its last five
				// characters, adding "sort", and putting back everything from the last dot onward.
				// For "filter.xslt" the first part is "filter", the extension is ".xslt", and the
				// result is "filtersort.xslt". The dropped part equals the extension when that
				// extension, dot included, is five characters long, as ".xslt" is.
				filterXSLTPath_sort = filterSortXsltFilename.Substring(0, filterSortXsltFilename.Length - 5) + "sort"
					+ filterSortXsltFilename.Substring(filterSortXsltFilename.LastIndexOf("."), filterSortXsltFilename.Length - filterSortXsltFilename.LastIndexOf("."));
			}


			//3 Create the new worksheet xml using the supporting files and data retrieved from the 
			//  protocol and patientdetails xml files.
			if (Acknowledgement.Code == AcknowledgeCode.Success)
			{
				String errMsg = "";

				//load protocol and patientDetails xml into 2 xml data structures
				if (Acknowledgement.Code == AcknowledgeCode.Success)
				{
					// The five loads run in this order inside one try, so the first that throws
					// stops the rest; whichever document failed, the code is
					// ErrorLoadingPrepopulationXmlFiles and only the exception message tells them
					// apart.
					try
					{
						//load source documents into memory
						protocolXml.LoadXml(strProtocolXml);
						// prepopulationXml is the map from question object and property to XPath
						// expressions into the patient details; CreateDataEntryXml queries it with
						// absolute paths starting at a "questions" root whose "question" children
						// carry object and property attributes.
						prepopulationXml.Load(prepopulationXMLPath);
						patientDetailsXml.LoadXml(strPatientDetailsXml);
						filterStylesheetXml.Load(filterXSLTPath);
						// The derived sort stylesheet has to exist beside the filter stylesheet;
						// if it is missing, this load throws and the build stops before any
						// question is processed.
						filterSortStylesheetxml.Load(filterXSLTPath_sort);

					}
					catch (Exception ex)
					{
						errMsg = "There was a problem loading a Prepopulation Xml file. Error details: " + ex.Message;
						Acknowledgement.Code = (int)ErrorEnum.ErrorLoadingPrepopulationXmlFiles;
						Acknowledgement.Detail = errMsg;
						Acknowledgement.Source = ex.Source;
					}

					//apply filters and create the Worksheet xml document.
					if (Acknowledgement.Code == AcknowledgeCode.Success)
					{


						try
						{
							XmlDocument DataEntryXmlDoc;
							// CreateDataEntryXml installs a fresh Acknowledge at its start and
							// returns it, so the code checked after this call is the build's own
							// result and not one left from the loading steps.
							Acknowledgement = CreateDataEntryXml(protocolXml, prepopulationXml, patientDetailsXml, filterStylesheetXml, filterSortStylesheetxml, applicationName, out DataEntryXmlDoc);
							// The text is copied whatever code came back, so after a failure
							// part-way through the question loop the caller still receives the
							// prtobjct elements made before it; the returned code, not the text,
							// says whether the build finished.
							DataEntryXml = DataEntryXmlDoc.InnerXml;

						}
						catch (Exception ex)
						{
							errMsg = "Problem creating DataEntry xml. Details: " + ex.Message;
							Acknowledgement.Code = (int)ErrorEnum.ErrorCreatingDataEntryXml;
							Acknowledgement.Source = ex.Source;
							Acknowledgement.Detail = errMsg;
						}
					}
				}
			}

			// The returned object is the one held in Acknowledgement, so the caller and this
			// instance see the same code afterwards.
			return Acknowledgement;
		}

		/// <summary>
		/// Parses strPatientDetailsXml into a document of its own, so malformed patient details are
		/// first reported here under the schema-version code rather than as a loading error in
		/// ProcessDetails. The version is read from an attribute of the root element; the element
		/// name and the attribute name are passed in by the caller.
		/// </summary>
		private Acknowledge getPatientDetailsVersion(string strVersionXPath, string strVersionAttribute,
			string strPatientDetailsXml, out string schemaVersion)
		{
			string errMsg;
            string nameSpaceValue;
			XmlNode versionNode;
			Acknowledge objAck = new Acknowledge();
			XmlDocument PatDetsXml = new XmlDocument();
			PatDetsXml.XmlResolver = null;
            XmlNamespaceManager tpiNSManager;

			schemaVersion = "";
			nameSpaceValue = "tpi";
			try
			{
				PatDetsXml.LoadXml(strPatientDetailsXml); 
                //add the target Namespace
                objAck = AddNameSpaceToXml(PatDetsXml, nameSpaceValue, "http://www.show.scot.nhs.uk/isd/ThirdPartyInterface", out tpiNSManager);
				// The path "tpi:PatientDetailsDocument" is evaluated from the document node, so it
				// matches the root element only when the root has that local name in the tpi
				// namespace; any other root gives null, leaving schemaVersion as "" and the code
				// unchanged.
				versionNode = PatDetsXml.SelectSingleNode(nameSpaceValue+":" + strVersionXPath, tpiNSManager);
				if (versionNode != null)
				{
					// A matching root without the attribute makes GetNamedItem return null;
					// reading Value then throws, and the handler below turns that into the
					// schema-version error.
					schemaVersion = versionNode.Attributes.GetNamedItem(strVersionAttribute).Value;
				}
			}
			catch (Exception ex)
			{
				errMsg = "Problem getting the patient details schema version. Details: " + ex.Message;
				objAck.Code = (int)ErrorEnum.UnexpectedErrorGettingSchemaVersionFromPatientDetailsXml;
				objAck.Source = ex.Source;
				objAck.Detail = errMsg;
			}


			// objAck is the one returned by AddNameSpaceToXml when LoadXml succeeded, otherwise
			// the one created at the start; either way ProcessDetails stores it as the new shared
			// Acknowledgement.
			return objAck;
		}
		/// <summary>
		/// Writes the patient-details text to a file in the debug directory named after the text of
		/// the Surname element. The namespace manager is made from tmpXmlDoc's name table before
		/// LoadXml; LoadXml keeps that name table, so the tpi prefix still resolves in the query
		/// below. No file is written when the Surname element is absent or empty.
		/// </summary>
		private Acknowledge WritePatientDetailsToDisk(string strPatientDetailsXml)
		{
            string SchemaPath,patNo;
            string debugDir = "c:\\debug";
			XmlDocument tmpXmlDoc = new XmlDocument();
			Acknowledge objAck = new Acknowledge();
            XmlNamespaceManager tpiNSManager=null;

			//code used to store the document in a particular folder on the gateway shoud not be shipped.

			if (objAck.Code == AcknowledgeCode.Success)
			{
                //add the target Namespace
                objAck = AddNameSpaceToXml(tmpXmlDoc, "tpi", "http://www.show.scot.nhs.uk/isd/ThirdPartyInterface", out tpiNSManager);
				if (objAck.Code == AcknowledgeCode.Success)
				{
					try
					{
						SchemaPath = "/tpi:PatientDetailsDocument/tpi:PatientDemographics/tpi:Surname";
						tmpXmlDoc.LoadXml(strPatientDetailsXml);
						XmlNode patNode = tmpXmlDoc.SelectSingleNode(SchemaPath, tpiNSManager);
						if (patNode != null)
						{
							patNo = patNode.InnerText;
							if (patNo.Length > 0)
							{
								if (!Directory.Exists(debugDir))
								{
									Directory.CreateDirectory(debugDir);
								}
								// The file name is the Surname text plus ".xml"; an existing file
								// of that name is deleted and written again, and WriteLine adds a
								// line break after the XML.
								string filepath = debugDir + "\\" + patNo + ".xml";
								if (File.Exists(filepath))
								{
									File.Delete(filepath);
								}
								TextWriter tw = new StreamWriter(filepath);

								// write a line of text to the file
								tw.WriteLine(strPatientDetailsXml);

								// close the stream
								tw.Close();
							}
						}
					}
					catch (Exception ex)
					{
						// Any exception from the load, the query or the file calls ends here, with
						// the debug directory appended to the detail.
						objAck.Code = (int)ErrorEnum.UnexpectedErrorWritingPatientDetailsToDisk;
						objAck.Detail = ex.Message + "Unable to save the patient details xml to disk - debugdirectory=" + debugDir;
					}
				}
			}
			return objAck;
		}



		/// <summary>
		/// Builds one template of the form xsl:template match=strAttribValue, holding xsl:if
		/// test=strFilter, holding xsl:copy-of select=".", and inserts it into StylesheetXml. When
		/// the stylesheet runs, each node matched by strAttribValue is copied with its whole
		/// subtree if strFilter is true for it and produces nothing otherwise. The new elements
		/// carry no namespace declarations of their own, so the tpi prefix and any extension
		/// prefixes used in strFilter must be declared on the stylesheet element.
		/// </summary>
		private Acknowledge AppendToStylesheet(string strFilter, string strAttribValue, ref XmlDocument StylesheetXml)
		{
			XmlNode objTemplateNode, objIfNode, objCopyOfNode, selectedNode;
			string errMsg;
			string xsltNamespace = "http://www.w3.org/1999/XSL/Transform";
			string xPath;
			XmlNamespaceManager xsltNSManager = new XmlNamespaceManager(StylesheetXml.NameTable);
			xsltNSManager.AddNamespace("xsl", xsltNamespace);

			try
			{
				objTemplateNode = StylesheetXml.CreateNode(XmlNodeType.Element, "xsl", "template", xsltNamespace);
				// Each AppendAttribute call returns the shared Acknowledgement, so a failure on
				// any of the three attributes skips the later steps and leaves the template
				// unattached.
				Acknowledgement = AppendAttribute(StylesheetXml, objTemplateNode, "match", strAttribValue);
				if (Acknowledgement.Code == AcknowledgeCode.Success)
				{
					//  start the filter from the filter and append it to the outputXslt doc
					objIfNode = StylesheetXml.CreateNode(XmlNodeType.Element, "xsl", "if", xsltNamespace);
					Acknowledgement = AppendAttribute(StylesheetXml, objIfNode, "test", strFilter);
					if (Acknowledgement.Code == AcknowledgeCode.Success)
					{
						objCopyOfNode = StylesheetXml.CreateNode(XmlNodeType.Element, "xsl", "copy-of", xsltNamespace);
						Acknowledgement = AppendAttribute(StylesheetXml, objCopyOfNode, "select", ".");
						if (Acknowledgement.Code == AcknowledgeCode.Success)
						{
							objIfNode.AppendChild(objCopyOfNode);
							objTemplateNode.AppendChild(objIfNode);

							//write the template down to the outputFilterXslt
							xPath = "/xsl:stylesheet/xsl:template[@match='*']";
							// New templates are inserted directly after the catch-all template
							// matching "*". The stylesheet must contain that template, or this
							// throws and is reported as 21004. The filter document is modified in
							// place: applyFilters hands in a copy for each question.
							selectedNode = StylesheetXml.DocumentElement.SelectSingleNode(xPath, xsltNSManager);
							// A match made of one element name has default priority 0, above the
							// -0.5 of "*", and a multi-step path has 0.5, so nodes it names go to
							// this template instead of the catch-all.
							selectedNode.ParentNode.InsertAfter(objTemplateNode, selectedNode);
						}
					}
				}
			}
			catch (Exception ex)
			{
				errMsg = "Problem creating Prepopulation stylesheet. Details: " + ex.Message;
				Acknowledgement.Code = (int)ErrorEnum.ErrorCreatingPrepopulationStylesheet;
				Acknowledgement.Source = ex.Source;
				Acknowledgement.Detail = errMsg;
			}
			return Acknowledgement;

		}

		/// <summary>
		/// Compiles the stylesheet and applies it to input, returning the result as a new
		/// XmlDocument in output. output stays null unless both the load and the transform succeed;
		/// because the load step only writes errors into the shared Acknowledgement, a code already
		/// set before this call also skips the transform.
		/// </summary>
		private Acknowledge Transform(XPathDocument input, IXPathNavigable stylesheet,
			 out XmlDocument output)
		{

			string errMsg;
			XslCompiledTransform myXslTrans = new XslCompiledTransform();
			//this will store the results of the transformation.
			output = null;

			//attempt to load the stylesheet
			try
			{
				// XsltSettings(false, true) turns off the document() function and turns on
				// embedded script blocks; the null resolver means external resources such as
				// xsl:import and xsl:include targets are not resolved.
				myXslTrans.Load(stylesheet, new XsltSettings(false, true), null);
			}
			catch (Exception ex)
			{
				errMsg = "Problem loading patient details filter stylesheet. Details: " + ex.Message;
				Acknowledgement.Code = (int)ErrorEnum.ErrorLoadingFilterStylesheet;
				Acknowledgement.Source = ex.Source;
				Acknowledgement.Detail = errMsg;
			}


			if (Acknowledgement.Code == AcknowledgeCode.Success)
			{
				XmlDocument objXD = new XmlDocument();
                XsltTransformation.ExtensionObjects.XsltDateMatch xdm = new XsltTransformation.ExtensionObjects.XsltDateMatch();
				XsltTransformation.ExtensionObjects.XsltRegularExpression xre = new XsltTransformation.ExtensionObjects.XsltRegularExpression();
                XsltTransformation.ExtensionObjects.XsltSchemeMatch xsm = new XsltTransformation.ExtensionObjects.XsltSchemeMatch();
				try
				{
					StringWriter sw = new StringWriter();
					XmlTextWriter writer = new XmlTextWriter(sw);
					//create extension object to handle embedded date matching in xpath expression in the stylesheet
					XsltArgumentList xslArgs = new XsltArgumentList();

					// Extension objects are found by namespace URI, so the stylesheet's own
					// namespace declarations decide which prefix reaches which object; the filter
					// expressions written by CreateFilterStylesheet call them through the prefixes
					// SchMatObj, DatMatObj and RegExpObj.
					xslArgs.AddExtensionObject("urn:xsltExtension-DateMatch", xdm);
					xslArgs.AddExtensionObject("urn:xsltExtension-RegularExpression", xre);
					xslArgs.AddExtensionObject("urn:xsltExtension-SchemeMatch", xsm);


					// transform the input document to output the matching patient details records.
					myXslTrans.Transform(input, xslArgs, writer);
					//return the result
					objXD.LoadXml(sw.ToString());
					// The written text is parsed back with LoadXml, which needs exactly one root
					// element; output with no element or with several top-level elements throws
					// here and is reported as ErrorApplyingFilterStylesheet.
					output = objXD;
				}
				catch (Exception ex)
				{
					errMsg = "Problem applying stylesheet. Details: " + ex.Message;
					Acknowledgement.Code = (int)ErrorEnum.ErrorApplyingFilterStylesheet;
					Acknowledgement.Source = ex.Source;
					Acknowledgement.Detail = errMsg;
				}
			}
			return Acknowledgement;
		}

        /// <summary>
        /// Reads one attribute's value into strValue, giving "" when the attribute is absent and
        /// leaving the code unchanged. A null node, or a node whose Attributes is null, throws
        /// inside the try and sets ErrorRetrievingAttributeValue on the shared object, which the
        /// later code checks in the question loop then see.
        /// </summary>
        private Acknowledge GetAttributeValue(XmlNode nodeIn, string strAttrib, out string strValue)
        {
            strValue = "";

            try
            {
                if (nodeIn.Attributes.GetNamedItem(strAttrib) != null)
                {
                    strValue = nodeIn.Attributes.GetNamedItem(strAttrib).Value;
                }
            }
            catch (Exception ex)
            {
                Acknowledgement.Code = (int)ErrorEnum.ErrorRetrievingAttributeValue;
                Acknowledgement.Source = ex.Source;
                Acknowledgement.Detail = "Problem getting attribute value. Details: " + ex.Message;
            }
            return Acknowledgement;
        }

        /// <summary>
        /// Creates a namespace manager on the given document's name table with one prefix mapping.
        /// It returns a new Acknowledge rather than the shared one, so assigning its result to
        /// Acknowledgement, as CreateDataEntryXml does, replaces any code set earlier.
        /// </summary>
        private Acknowledge AddNameSpaceToXml(XmlDocument patientDetailsXml, string prefix, string uri, out XmlNamespaceManager tpiNSManager)
        {
            string errMsg;
            Acknowledge objAck = new Acknowledge();
            tpiNSManager = null;

            try
            {
                tpiNSManager = new XmlNamespaceManager(patientDetailsXml.NameTable);
                tpiNSManager.AddNamespace(prefix, uri);
            }
            catch (Exception ex)
            {
                errMsg = "Problem creating namespace manager for patientDetailsXml. Details: " + ex.Message;
                objAck.Code = (int)ErrorEnum.ErrorCreatingNamespaceManager;
                objAck.Source = ex.Source;
                objAck.Detail = errMsg;
            }
            
            return objAck;
        }

        /// <summary>
        /// Builds the prtobjcts document one question at a time. For each protocol question it
        /// reads object, property, id and type, checks for generic filters and a row limit, then
        /// takes one of two routes: a lookup by object and property in the prepopulation map for
        /// single values, or a lookup by object only that yields a patient-details node to filter
        /// or copy and then sort into a record set. A step that fails sets the shared code, after
        /// which no later question produces an entry.
        /// </summary>
        private Acknowledge CreateDataEntryXml(XmlDocument protocolXml, XmlDocument prepopulationXml, XmlDocument patientDetailsXml
            , XmlDocument filterStylesheetXml, XmlDocument filterSortStylesheetxml, string applicationName,
            out XmlDocument DataEntryXml)
        {
            string strExistingXPath;
            string errMsg = "";
            string strObjectValue = "";
            string strQuestionId = "";
            string strQuestionType = "";
            string strPropertyValue = "";
            string patDetValue = "";
            string formatStr = "";
            string strPPID = "";
            string formattedPatDetValue = "";
            string separator = "";
            XmlDocument FilteredPatientXml = null;
            XmlNodeList questionsNodeList = null;
            XmlNodeList prepopXpathNodeList = null;
            XmlNode XPathNode = null;
            XmlNode currPatDetObj = null;
            XmlNode PatientDetailsNode = null;
            XmlNamespaceManager tpiNSManager= null;

            Boolean HasFilters;
            Boolean multipleFlag;
            string[,] arr;
            int index, lastValueIndex;
            int maxRows = 0;


            DataEntryXml = null;

            HasFilters = false;
            // Taking the fresh Acknowledge from AddNameSpaceToXml clears any code left on the
            // shared property before the build starts.
            Acknowledgement = AddNameSpaceToXml(patientDetailsXml, "tpi", "http://www.show.scot.nhs.uk/isd/ThirdPartyInterface", out tpiNSManager);

            //create a new, empty data entry xml
            if (Acknowledgement.Code == AcknowledgeCode.Success)
            {
                DataEntryXml = new XmlDocument();
                try
                {
                    DataEntryXml.LoadXml("<prtobjcts/>");
                }
                catch (Exception ex)
                {
                    errMsg= "Problem loading Xml. Details: " + ex.Message;
                    Acknowledgement.Code= (int)ErrorEnum.ErrorLoadingXml;
                    Acknowledgement.Source= ex.Source;
                    Acknowledgement.Detail= errMsg;
                }
            }

            //retrieve the questions from the protocol xml file.
            if (Acknowledgement.Code == AcknowledgeCode.Success)
            {
                // The path is absolute, so it searches the whole protocol in document order;
                // @object!='' is true only for a question that has an object attribute with a
                // non-empty value, so questions without one are never prepopulated.
                strExistingXPath = "/descendant::question[@object!='']";
                try
                {
                    questionsNodeList = protocolXml.DocumentElement.SelectNodes(strExistingXPath);
                }
                catch (Exception ex)
                {
                    errMsg= "Problem applying Xpath to protocolXml. Details: " + ex.Message;
                    Acknowledgement.Code= (int)ErrorEnum.ErrorApplyingXpath;
                    Acknowledgement.Source= ex.Source;
                    Acknowledgement.Detail= errMsg;
                }
            }

            if (Acknowledgement.Code == AcknowledgeCode.Success)
            {

                //loop through all the questions in protocolxml 
                //if the checkbox windows is set then simply try finding a single node corresponding to the object attribute value.
                //from the prepop xml, if found and adding the question and values to the data entry xml
                //if the checkbox window is set and filters apply.
                //use the object/property to create an xpath on the prepopulation xml ie. Questions/Question[@object=obj]/XPath
                try
                {
                    foreach (XmlNode currQuestionNode in questionsNodeList)
                    {
                        // These are reset for each question because the output test below looks at
                        // FilteredPatientXml, PatientDetailsNode and patDetValue; a value left
                        // from the previous question would otherwise produce an entry for this
                        // one. HasFilters and maxRows are overwritten by the two checks below
                        // whenever the code is still Success.
                        patDetValue = "";
                        formatStr = "";
                        lastValueIndex = -1;
                        FilteredPatientXml = null;
                        currPatDetObj = null;
                        PatientDetailsNode = null;

                        Acknowledgement = GetAttributeValue(currQuestionNode, "object", out strObjectValue);
                        if (Acknowledgement.Code == AcknowledgeCode.Success)
                        {
                            Acknowledgement = GetAttributeValue(currQuestionNode, "property", out strPropertyValue);
                        }
                        if (Acknowledgement.Code == AcknowledgeCode.Success)
                        {
                            Acknowledgement = GetAttributeValue(currQuestionNode, "id", out strQuestionId);
                        }
                        if (Acknowledgement.Code == AcknowledgeCode.Success)
                        {
                            Acknowledgement = GetAttributeValue(currQuestionNode, "type", out strQuestionType);
                        }
                        if (Acknowledgement.Code == AcknowledgeCode.Success)
                        {
                            Acknowledgement = checkQuestionForFilters(currQuestionNode, out HasFilters);
                            if (Acknowledgement.Code != AcknowledgeCode.Success)
                            {
                                // break leaves the foreach over all questions, not just this step,
                                // and the filter-check error is returned.
                                break; //drop out of loop
                            }
                            Acknowledgement=checkForMaxRowsRestriction(currQuestionNode,out maxRows);
                            if (Acknowledgement.Code != AcknowledgeCode.Success)
                            {
                                break; //drop out of loop
                            }
                        }
                       
                                                
                        bool lookUpByObjectAndProperty;
                        
                        if (Acknowledgement.Code == AcknowledgeCode.Success)
                        {
                            // Option groups and plain fields without filters are looked up by
                            // object and property; tables, and non-option fields that have
                            // filters, are looked up by object alone. For example "text" without
                            // filters and "radio" with filters take the first route, while
                            // "table", and "check" with filters, take the second.
                            lookUpByObjectAndProperty = (HasFilters == false || isOptionGroup(strQuestionType)) && !isTable(strQuestionType);

                            // getting patient details about a field question
                            if (lookUpByObjectAndProperty)
                            {
                                // Each matching question element in the map holds one or more
                                // xpath children whose text is an XPath into the patient details
                                // written with the tpi prefix.
                                strExistingXPath = "/questions/question[@object='" + strObjectValue + "' and @property='" + strPropertyValue + "']/xpath";
                            }
                            else
                            {
                                strExistingXPath = "/questions/question[@object='" + strObjectValue + "']/xpath";
                            }

                            //retrieve it from the prepop xml by using the source attribute from the 
                            //currQuestionNode object element in the prepop xml
                            try
                            {
                                if (lookUpByObjectAndProperty)
                                {
                                    // All xpath children of the matching question are collected;
                                    // more than one means a composite value built from a format
                                    // string, exactly one means a single value.
                                    prepopXpathNodeList = prepopulationXml.SelectNodes(strExistingXPath);
                                    XPathNode = prepopXpathNodeList.Item(0);
                                    if (prepopXpathNodeList.Count > 1)
                                    {
                                        // format and separator are read from the question element
                                        // that owns the xpath nodes, and the separator defaults to
                                        // one space. Without a format attribute the composite
                                        // branch leaves patDetValue empty, so the question gets no
                                        // value from it.
                                        if (XPathNode.ParentNode.Attributes.GetNamedItem("format") != null)
                                        {
                                            formatStr = XPathNode.ParentNode.Attributes.GetNamedItem("format").Value;
                                        }
                                        separator = " ";
                                        if (XPathNode.ParentNode.Attributes.GetNamedItem("separator") != null)
                                        {
                                            separator = XPathNode.ParentNode.Attributes.GetNamedItem("separator").Value;
                                        }
                                        // The format string holds "[id]" markers, and each marker
                                        // is replaced by the value of the prepopulation xpath with
                                        // that id. For example "[1][2]" with values "12 High St"
                                        // and "Leith" and separator " " gives "12 High St Leith".
                                        if (formatStr.Length > 0)
                                        {
                                            formattedPatDetValue = formatStr;
                                            index = 0;
                                            // Each row holds the selected value in column 0 and
                                            // the xpath's id in column 1; a row whose id lookup
                                            // failed keeps null in column 0, but the code is then
                                            // no longer Success and the two passes below are
                                            // skipped.
                                            arr = new string[prepopXpathNodeList.Count, 2];
                                            foreach (XmlNode prepopXpathNode in prepopXpathNodeList)
                                            {
                                                Acknowledgement = GetAttributeValue(prepopXpathNode, "id", out strPPID);
                                                if (Acknowledgement.Code == AcknowledgeCode.Success)
                                                {
                                                    strExistingXPath = prepopXpathNode.InnerText;
                                                    // A row with an empty xpath has no value, and its
                                                    // marker is removed like that of a blank value.
                                                    arr[index, 0] = "";
                                                    arr[index, 1] = strPPID;
                                                    if (strExistingXPath.Length > 0)
                                                    {
                                                        SelectInfoFromPatientDetails(strExistingXPath, patientDetailsXml, tpiNSManager, out patDetValue);
                                                        arr[index, 0] = patDetValue;
                                                    }
                                                }
                                                index++;
                                            }
                                            //now calculate the last index of the patient details item that has a value
                                            if (Acknowledgement.Code == AcknowledgeCode.Success)
                                            {
                                                index = 0;
                                                // The first pass records the index of the last row
                                                // with a non-blank value, so the second pass can
                                                // leave the separator off that value. With values
                                                // "A", "B", "" the last index is 1, so "A" gets a
                                                // separator and "B" does not.
                                                for (; index <= arr.GetUpperBound(0); index++)
                                                {
                                                    if (arr[index, 0].Trim().Length > 0)
                                                    {
                                                        lastValueIndex = index;
                                                    }
                                                }
                                                index = 0;
                                                for (; index <= arr.GetUpperBound(0); index++)
                                                {
                                                    patDetValue = arr[index, 0];
                                                    strPPID = arr[index, 1];
                                                    if (patDetValue.Trim().Length > 0)
                                                    {
                                                        // The separator follows each non-blank value except
                                                        // the last one, while blank values drop their marker
                                                        // outright. With format "[1][2][3]", values "A", "",
                                                        // "C" and a space separator, "[1]" becomes "A ",
                                                        // "[2]" becomes "" and "[3]" becomes "C", giving "A
                                                        // C".
                                                        if (index != lastValueIndex)
                                                        {
                                                            //Do not add the seperator on the last member of the array.
                                                            patDetValue = patDetValue + separator;
                                                        }
                                                        formattedPatDetValue = formattedPatDetValue.Replace("[" + strPPID + "]", patDetValue);

                                                    }
                                                    else
                                                    {
                                                        formattedPatDetValue = formattedPatDetValue.Replace("[" + strPPID + "]", "");
                                                    }

                                                }
                                                // If no marker was replaced, for instance because
                                                // the ids do not appear in the format, the text
                                                // still equals the format and the question gets no
                                                // value; otherwise the formatted text, including any
                                                // literal text of the format, becomes the value.
                                                if (formattedPatDetValue != formatStr)
                                                {
                                                    patDetValue = formattedPatDetValue;
                                                }
                                                else
                                                {
                                                    patDetValue = "";
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {

                                        // For radio and select questions the xpath selects a
                                        // patient-details node rather than text, and that node is
                                        // then mapped to one of the question's option values.
                                        if (isOptionGroup(strQuestionType))
                                        {
                                            //if the node is an option group find the related value from the patient details xml
                                            strExistingXPath = XPathNode.InnerText;
                                            if (strExistingXPath.Length > 0)
                                            {
                                                multipleFlag = false;
                                                if (XPathNode.ParentNode.Attributes.GetNamedItem("multiple") != null)
                                                {
                                                    // bool.Parse accepts "true" or "false" in any letter
                                                    // case; other text throws and is reported by the
                                                    // handler at the end of this question as
                                                    // ErrorApplyingXpath.
                                                    multipleFlag = bool.Parse(XPathNode.ParentNode.Attributes.GetNamedItem("multiple").Value);
                                                }
                                                Acknowledgement = SelectInfoFromPatientDetails(strExistingXPath,
                                                    patientDetailsXml, tpiNSManager, out currPatDetObj);
                                                if (Acknowledgement.Code == AcknowledgeCode.Success && currPatDetObj != null)
                                                {
                                                    // With multiple set, the selected node holds several
                                                    // records; GetMostRecentValue is called with an
                                                    // empty property, so it returns no text but gives
                                                    // back the record with the latest RecordedDate as
                                                    // PatientDetailsNode.
                                                    if (multipleFlag)
                                                    {
                                                        //get the most recent node out
                                                        Acknowledgement = GetMostRecentValue(currPatDetObj, tpiNSManager
                                                            , "", out patDetValue, out PatientDetailsNode);
                                                    }
                                                    else
                                                    {
                                                        PatientDetailsNode = currPatDetObj;
                                                    }
                                                    if (Acknowledgement.Code == AcknowledgeCode.Success && PatientDetailsNode != null)
                                                    {
                                                        // patDetValue becomes the matching option's value
                                                        // attribute, or "" when none matches;
                                                        // PatientDetailsNode is still set, so the question
                                                        // gets an entry whose value is empty in that case.
                                                        Acknowledgement = GetOptionValue(currQuestionNode, PatientDetailsNode, tpiNSManager,
                                                            out patDetValue);
                                                        if (Acknowledgement.Code != AcknowledgeCode.Success)
                                                        {
                                                            break; //drop out of the all question nodes loop.
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                        else
                                        {
                                            // For other field types the single xpath's text
                                            // selects the value directly; an empty xpath leaves
                                            // the value "".
                                            strExistingXPath = XPathNode.InnerText;
                                            if (strExistingXPath.Length > 0)
                                            {
                                                Acknowledgement = SelectInfoFromPatientDetails(strExistingXPath, patientDetailsXml, tpiNSManager,out patDetValue);
                                            }
                                        }

                                    }
                                }
                                else
                                {
                                    // Only the first xpath found under any question with this
                                    // object is used here, whatever its property; a question with
                                    // no map entry gets nothing from this route.
                                    XPathNode = prepopulationXml.SelectSingleNode(strExistingXPath);

                                    if (XPathNode != null)
                                    {
                                        strExistingXPath = XPathNode.InnerText;
                                        if (strExistingXPath.Length > 0)
                                        {
                                            Acknowledgement = SelectInfoFromPatientDetails(strExistingXPath, patientDetailsXml, tpiNSManager
                                                , out PatientDetailsNode);
                                            if (Acknowledgement.Code == AcknowledgeCode.Success)
                                            {
                                                // With filters, the selected node passes through a
                                                // copy of the filter stylesheet that keeps only
                                                // matching records; without filters, which on this
                                                // route means a table, the node is copied whole into
                                                // its own document.
                                                if (HasFilters)
                                                {
                                                    if (PatientDetailsNode != null)
                                                    {
                                                        Acknowledgement = applyFilters(patientDetailsXml,tpiNSManager, prepopulationXml, filterStylesheetXml, filterSortStylesheetxml,
                                                            protocolXml, strQuestionId, PatientDetailsNode, applicationName, out FilteredPatientXml);
                                                    }
                                                    if (Acknowledgement.Code != AcknowledgeCode.Success)
                                                    {
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    if (isTable(strQuestionType) && PatientDetailsNode != null)
                                                    {
                                                        FilteredPatientXml = new XmlDocument();
                                                        Acknowledgement = NodeToXmlDocument(PatientDetailsNode, ref FilteredPatientXml);
                                                    }
                                                }
                                            }

                                            // Sorting and the row limit apply to filtered and
                                            // unfiltered record sets alike, and FilteredPatientXml
                                            // is replaced by the sorted result.
                                            if (Acknowledgement.Code == AcknowledgeCode.Success && FilteredPatientXml != null)
                                            {
                                                Acknowledgement = SortAndRestrictSelectedPatientDetails(FilteredPatientXml, filterSortStylesheetxml,
                                                    maxRows, out FilteredPatientXml);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception in the lookup for one question, such as an XPath
                                // the processor rejects, is reported as ErrorApplyingXpath and
                                // ends the loop.
                                errMsg = "Problem applying Xpath to protocolXml. Details: " + ex.Message;
                                Acknowledgement.Code = (int)ErrorEnum.ErrorApplyingXpath;
                                Acknowledgement.Source = ex.Source;
                                Acknowledgement.Detail = errMsg;
                                break; //drop out of the all question nodes loop.
                            }
                        }

                        if (Acknowledgement.Code == AcknowledgeCode.Success)
                        {
                            // An entry is written when the question has a record set, a
                            // patient-details node or a non-empty value; a node alone is enough,
                            // even when no value came from it.
                            if (FilteredPatientXml != null || PatientDetailsNode != null || patDetValue.Length > 0)
                            {
                                // Question types not listed here get no entry even when data was
                                // found.
                                switch (strQuestionType)
                                {
                                    case "radio":
                                    case "select":
                                    case "check":
                                    case "text":
                                    case "date":
                                    case "hidden":
                                    case "textArea":
                                        // This call and the table call sit outside the
                                        // per-question try, so an exception from them, such as a
                                        // RecordedDate that cannot be parsed, is caught by the
                                        // outer handler as ErrorLoopingThroughQuestionNodes.
                                        Acknowledgement = CreateDataEntryXmlNodeForField(DataEntryXml, tpiNSManager, strQuestionId, strQuestionType,
                                            strPropertyValue, FilteredPatientXml, patDetValue);
                                        break;
                                    case "table":
                                    case "dynaTable":
                                        Acknowledgement = CreateDataEntryXmlNodeForTable(DataEntryXml, prepopulationXml, tpiNSManager,
                                            currQuestionNode, strObjectValue, strPropertyValue, strQuestionId, strQuestionType, FilteredPatientXml);
                                        break;
                                }
                            }
                            //Patient data for this question has now been finalised.
                        }
                    }
                }
                catch (Exception ex)
                {
                    errMsg = "Problem looping through question nodes when building DataEntry xml. Details: " + ex.Message;
                    Acknowledgement.Code = (int)ErrorEnum.ErrorLoopingThroughQuestionNodes;
                    Acknowledgement.Source = ex.Source;
                    Acknowledgement.Detail = errMsg;
                }
            }

            return Acknowledgement;
        }

        /// <summary>
        /// Applies the sort stylesheet to a record set and, when maxRows is above zero, keeps only
        /// that many records. The records are taken as the element children of the transform
        /// result's root, so the sort stylesheet has to put them there. The input goes through its
        /// OuterXml into an XPathDocument because Transform takes one.
        /// </summary>
        private Acknowledge SortAndRestrictSelectedPatientDetails(XmlDocument PatientDetailsXml, XmlDocument filterSortStylesheetxml, int maxRows, out XmlDocument SortedPatientDetailsXml)
        {
            SortedPatientDetailsXml = null;
            string errMsg, strTempXPath;
            XPathDocument objXD = null;
            XmlNode refinedPatDetNode = null;

            try
            {
                Acknowledgement = ConvertXmlToXPathDocument(PatientDetailsXml.OuterXml, out objXD);
                if (Acknowledgement.Code == AcknowledgeCode.Success)
                {
                    Acknowledgement = Transform(objXD, filterSortStylesheetxml, out SortedPatientDetailsXml);
                }

                if (Acknowledgement.Code == AcknowledgeCode.Success && maxRows > 0)
                {
                    // The path starts at the document, so "*" is the root element and the
                    // predicate keeps its first maxRows element children in document order, which
                    // is the sorted order. With maxRows 3 and five sorted records, the first three
                    // are kept.
                    strTempXPath = "*/child::*[position() <= " + maxRows.ToString() + "]";
                    XmlNode tmpNode;
                    XmlNodeList foundMaxPatRecTags = SortedPatientDetailsXml.SelectNodes(strTempXPath);
                    if (foundMaxPatRecTags != null)
                    {
                        foreach (XmlNode currNode in foundMaxPatRecTags)
                        {
                            tmpNode = currNode.CloneNode(true);
                            if (refinedPatDetNode == null)
                            {
                                // The root is cloned shallowly, which keeps its name and
                                // attributes but none of its children, and the kept records are
                                // appended to that clone.
                                refinedPatDetNode = currNode.ParentNode.CloneNode(false);
                            }
                            if (refinedPatDetNode != null)
                            {
                                refinedPatDetNode.AppendChild(tmpNode);
                            }
                        }
                        if (refinedPatDetNode!=null)
                        {
                            // The result document is reloaded from the new root's markup; if the
                            // root had no element children nothing was selected and the sorted
                            // document is returned as it was.
                            Acknowledgement = NodeToXmlDocument(refinedPatDetNode, ref SortedPatientDetailsXml);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errMsg = "Problem sorting and restricting the selected patient details. Details: " + ex.Message;
                Acknowledgement.Code = (int)ErrorEnum.UnexpectedErrorSortingAndRestrictingSelectedPatientDetails;
                Acknowledgement.Source = ex.Source;
                Acknowledgement.Detail = errMsg;
            }


            return Acknowledgement;
        }

        /// <summary>
        /// Reads the row limit from the count attribute of the question's first direct filters
        /// child of type Generic. A missing filter, a missing attribute or an empty value gives 0,
        /// meaning no limit; text that Int32.Parse rejects sets the count error on the shared
        /// object.
        /// </summary>
        private Acknowledge checkForMaxRowsRestriction(XmlNode questionNode, out int maxRows)
        {
            maxRows = 0;
            XmlNode genericFilter;
            string strCount;
            string errMsg;

            try
            {
                genericFilter = questionNode.SelectSingleNode("filters[@type='Generic']");
                if (genericFilter != null && genericFilter.Attributes.GetNamedItem("count") != null)
                {
                    strCount = genericFilter.Attributes.GetNamedItem("count").Value;
                    if (strCount.Length > 0)
                    {
                        maxRows = Int32.Parse(strCount);
                    }
                }
            }
            catch (Exception ex)
            {
                errMsg = "Problem getting the count attribute from the generic filter for question. Details: " + ex.Message;
                Acknowledgement.Code = (int)ErrorEnum.UnexpectedErrorGettingCountAttributeFromGenericFilter;
                Acknowledgement.Source = ex.Source;
                Acknowledgement.Detail = errMsg;
            }


            return Acknowledgement;
        }

        /// <summary>
        /// Replaces the whole content of SelectedPrePopXml with a parsed copy of the node's markup,
        /// so the node becomes that document's root; a null node leaves the document as it was and
        /// returns the current code.
        /// </summary>
        private Acknowledge NodeToXmlDocument(XmlNode nodePatInfo, ref XmlDocument SelectedPrePopXml)
        {
            if (nodePatInfo != null)
            {
                string errMsg;

                try
                {
                    SelectedPrePopXml.LoadXml(nodePatInfo.OuterXml);
                }
                catch (Exception ex)
                {
                    errMsg = "Problem loading the patient details xml into an xml document, Details: " + ex.Message;
                    Acknowledgement.Code = (int)ErrorEnum.ErrorLoadingXml;
                    Acknowledgement.Source = ex.Source;
                    Acknowledgement.Detail = errMsg;
                }
            }

            return Acknowledgement;
        }

        /// <summary>
        /// Removes remaining "[...]" markers from the text. Each pass takes the first "[" and the
        /// next "]" after it and removes all copies of that marker at once before searching again;
        /// for "A [3] B [4]" the passes give "A  B [4]" and then "A  B ".
        /// </summary>
        private Acknowledge RemoveRemainingMarkers(ref string formattedPatDetValue)
        {
            int startOfIdPosition, endOfIdPosition, lengthOfIdTag;
            string currId;
            startOfIdPosition = formattedPatDetValue.IndexOf("[");
            while (startOfIdPosition > -1)
            {
                //to remove the first or opening square bracket
                endOfIdPosition = formattedPatDetValue.IndexOf("]", startOfIdPosition);
                if (endOfIdPosition > -1)
                {
                    lengthOfIdTag = (endOfIdPosition - startOfIdPosition) + 1;
                    currId = formattedPatDetValue.Substring(startOfIdPosition, lengthOfIdTag);
                    formattedPatDetValue = formattedPatDetValue.Replace(currId, "");
                }

                startOfIdPosition = formattedPatDetValue.IndexOf("[");
            }

            return Acknowledgement;
        }

        /// <summary>
        /// The XPath runs from the document node and must use the tpi prefix for patient-details
        /// elements. InnerText joins the text of the first matching node and all its descendants,
        /// so a path selecting an element with children yields their text run together.
        /// </summary>
        private Acknowledge SelectInfoFromPatientDetails(string xPath, XmlDocument patientDetailsXml,
            XmlNamespaceManager tpiNSManager, out string patDetValue)
        {
            /*************************************************************************************************
             * 
             * Name: SelectInfoFromPatientDetails
             * 
             * Description: This routine will retrieve the specified patient details information for a specified
             *              question object/property. If there is no matching patient details information code=0 
             *              and patDetValue="".
             * 
             * ************************************************************************************************/
            patDetValue = "";
            XmlNode patDetNode;
            string errMsg;
            try
            {
                patDetNode = patientDetailsXml.SelectSingleNode(xPath, tpiNSManager);
                if (patDetNode != null)
                {
                    patDetValue = patDetNode.InnerText;
                }
            }
            catch (Exception ex)
            {
                errMsg = "Problem selecting the patient details for this question, Details: " + ex.Message;
                Acknowledgement.Code = (int)ErrorEnum.ErrorSelectingPatientDetailsFromXml;
                Acknowledgement.Source = ex.Source;
                Acknowledgement.Detail = errMsg;
            }

            return Acknowledgement;
        }

        /// <summary>
        /// Node counterpart of the overload above, used where the caller needs the element itself:
        /// option groups, record sets to be filtered, and tables.
        /// </summary>
        private Acknowledge SelectInfoFromPatientDetails(string xPath, XmlDocument patientDetailsXml,
            XmlNamespaceManager tpiNSManager, out XmlNode nodePatInfo)
        {
            /*************************************************************************************************
             * 
             * Name: SelectInfoFromPatientDetails
             * 
             * Description: This routine will retrieve the specified patient details node for a specified
             *              question object/property. If there is no matching patient details information code=0 
             *              and nodePatInfo=null.
             * 
             * ************************************************************************************************/
            nodePatInfo = null;
            string errMsg;
            try
            {
                nodePatInfo = patientDetailsXml.SelectSingleNode(xPath, tpiNSManager);
            }
            catch (Exception ex)
            {
                errMsg = "Problem selecting the patient details for this question. strXpath=" + xPath + ", Details: " + ex.Message;
                Acknowledgement.Code = (int)ErrorEnum.ErrorSelectingPatientDetailsFromXml;
                Acknowledgement.Source = ex.Source;
                Acknowledgement.Detail = errMsg;
            }

            return Acknowledgement;
        }

        private Acknowledge CreateDataEntryXmlNodeForField(XmlDocument DataEntryXml, XmlNamespaceManager tpiNameSpaceManager,
            string strQuestionId, string strQuestionType, string strPropertyValue, XmlDocument FilteredPatientXml,
            string patDetValue)
        {

            /***************************************************************************************************************
            // For each of the data patient entry according to the data mapping file, we need to create a new XML element
            // as the patient data entry XML.
            //      <prtobjcts>
            //          <prtobjct id="admloc" type="select" value="..."/>
            //      </prtobjcts>
            // The 'id' is the question id and the 'value' is extracted from the patient details file.
            // The prtobjct type is the type used on the question as written in the protocol xml.
*******************************************************************************************************************/
            XmlNode dataPatientEntryNode = DataEntryXml.CreateNode(XmlNodeType.Element, "prtobjct", "");
            XmlNode PatientDetailsMostRecentRecord;
            string errMsg;
            if (dataPatientEntryNode != null)
            {

                // A record set replaces any value passed in: a check question gets "true" when the
                // filtered root kept any child and "" otherwise, and other types take the property
                // value from the record with the latest RecordedDate.
                if (FilteredPatientXml != null)
                {
                    if (strQuestionType == "check")
                    {
                        if (FilteredPatientXml.DocumentElement.ChildNodes.Count > 0)
                        {
                            patDetValue = "true";
                        }
                        else
                        {
                            patDetValue = "";
                        }
                    }
                    else
                    {
                        // GetMostRecentValue looks for the question's property name as a tpi
                        // element at any depth below each record.
                        GetMostRecentValue(FilteredPatientXml, tpiNameSpaceManager, strPropertyValue, out patDetValue, out PatientDetailsMostRecentRecord);
                    }
                }
                Acknowledgement = AppendAttribute(DataEntryXml, dataPatientEntryNode, "id", strQuestionId);
                if (Acknowledgement.Code == AcknowledgeCode.Success)
                {
                    Acknowledgement = AppendAttribute(DataEntryXml, dataPatientEntryNode, "type", strQuestionType);
                    if (Acknowledgement.Code == AcknowledgeCode.Success)
                    {
                        // Only a non-empty value is converted, so an empty date is written as "".
                        if (strQuestionType == "date" && patDetValue.Length>0)
                        {
                            Acknowledgement = ConvertToGatewayDateFormat(ref patDetValue);                            
                        }
                        
                        // A failed date conversion keeps its code (21600) in Acknowledgement, so
                        // this node is not appended and the question loop ends with that code.
                        Acknowledgement = AppendAttribute(DataEntryXml, dataPatientEntryNode, "value", patDetValue);
                        
                        if (Acknowledgement.Code == AcknowledgeCode.Success)
                        {
                            try
                            {
                                DataEntryXml.DocumentElement.AppendChild(dataPatientEntryNode);
                            }
                            catch (Exception ex)
                            {
                                 errMsg = "Problem appending the data entry xml node to the root node. Details: " + ex.Message;
                                 Acknowledgement.Code = (int)ErrorEnum.ErrorAppendingDataEntryXmlNode;
                                 Acknowledgement.Source = ex.Source;
                                 Acknowledgement.Detail = errMsg;
                            }
                        }
                    }
                }
            }
            return Acknowledgement;
        }

        /// <summary>
        /// Rewrites a value of the form year-month-day, split on '-', as day, the first three
        /// letters of the month name in the current culture, and year, joined by '-'. Leading zeros
        /// go, so day "07" becomes "7". A month outside 1 to 12, fewer than three parts, or text
        /// after the day such as a time part throws; the fresh Acknowledge returned then carries
        /// UnexpectedErrorConvertingStringToDate and dateValue is left unchanged.
        /// </summary>
        private Acknowledge ConvertToGatewayDateFormat(ref string dateValue)
        {
            int intday, intmonth, intyear;
            Acknowledge objAck = new Acknowledge();

            try
            {
                string[] arrDate = dateValue.Split("-".ToCharArray());
                intyear = int.Parse(arrDate[0]);
                intmonth = int.Parse(arrDate[1]);
                intday = int.Parse(arrDate[2]);
                dateValue = intday.ToString() + "-" + DateTimeFormatInfo.CurrentInfo.GetMonthName(intmonth).Substring(0, 3)
                    + "-" + intyear.ToString();
            }
            catch (Exception ex)
            {
                objAck.Code = (int)ErrorEnum.UnexpectedErrorConvertingStringToDate;
                objAck.Detail = ex.Message;
                objAck.Source = ex.Source;
            }
            return objAck;
        }

        /// <summary>
        /// Writes one prtobjct for a table question, with a row per record in the filtered document
        /// and, in each row, a column per column element of the protocol question. Row ids count
        /// from 1 in record order, which is the sorted order. Each column's value is found by
        /// reading the xpath attribute of the matching column in the prepopulation map and
        /// searching for it below the record.
        /// </summary>
        private Acknowledge CreateDataEntryXmlNodeForTable(XmlDocument DataEntryXml, XmlDocument prepopulationXml, XmlNamespaceManager tpiNSManager ,
            XmlNode questionNode,string strObjectValue, string strPropertyValue, string strQuestionId,
            string strQuestionType , XmlDocument FilteredPatientXml)
        {
            int count;
            XmlNode filteredRecordsNode = FilteredPatientXml.DocumentElement;
            XmlNode tmpPrepopPropNode;
            XmlNode tmpPatientDetailsPropNode;
            XmlNodeList dynaTblColumns;
            string XPath, strcolumnLabeltextValue, patDetValue, strcolumnType, strcolumnId;
            //Create a node for the table - put id & type attributes against the node

            //create a node for the table, that will be used for both dynamic and static tables.
            XmlNode dataPatientEntryNode = DataEntryXml.CreateNode(XmlNodeType.Element, "prtobjct", "");
            if (dataPatientEntryNode != null)
            {
                // AppendAttribute reports any failure through the shared Acknowledgement, which
                // this method returns at its end.
                AppendAttribute(DataEntryXml, dataPatientEntryNode, "id", strQuestionId);
                AppendAttribute(DataEntryXml, dataPatientEntryNode, "type", strQuestionType);

                //This will loop through each of the property nodes i.e. records
                count = 1;
                // Iterating the root element enumerates its child nodes, each one a record.
                foreach (XmlNode tmpPatDetPropertyNode in filteredRecordsNode)
                {
                    //Create a Node for the Table Row and add to the table node
                    XmlElement dataEntryTableRowNode = DataEntryXml.CreateNode(XmlNodeType.Element, "row",
                        "") as XmlElement;

                    AppendAttribute(DataEntryXml, dataEntryTableRowNode,"id", count.ToString());

                    //This will loop through each of the 2 or more columns within the row.
                    XPath = "column";
                    dynaTblColumns = questionNode.SelectNodes(XPath);
                    foreach (XmlNode dynaTblColumnNode in dynaTblColumns)
                    {
                        patDetValue = "";
                        GetAttributeValue(dynaTblColumnNode, "id", out strcolumnId);
                        GetAttributeValue(dynaTblColumnNode, "property", out strPropertyValue);
                        // column headers are determined from the protocol.xml
                        GetAttributeValue(dynaTblColumnNode, "text", out strcolumnLabeltextValue);
                        GetAttributeValue(dynaTblColumnNode, "type", out strcolumnType);

                        if (strPropertyValue != "")
                        {
                            // The map path selects the xpath attribute of the column with this
                            // property under the question with this object; the attribute's value
                            // is prefixed with "descendant::", so a value such as "tpi:Name"
                            // becomes descendant::tpi:Name and matches at any depth below the
                            // record.
                            XPath = "/questions/question[@object='" + strObjectValue + "']/column[@property='" + strPropertyValue + "']/@xpath";
                            tmpPrepopPropNode = prepopulationXml.SelectSingleNode(XPath);

                            //retrieve the object 
                            XPath = "descendant::" + tmpPrepopPropNode.InnerText;
                            tmpPatientDetailsPropNode = tmpPatDetPropertyNode.SelectSingleNode(XPath,tpiNSManager);
                            if (tmpPatientDetailsPropNode != null)
                            {
                                patDetValue = tmpPatientDetailsPropNode.InnerText;
                            }
                        }
                        else
                        {
                            // A protocol column without a property still produces a column element
                            // with an empty value, keeping each row's columns in step with the
                            // protocol.
                            patDetValue="";
                        }
                        
                            //Create a Node for the column
                        XmlElement columnNode = DataEntryXml.CreateNode(XmlNodeType.Element, "column", "") as XmlElement;
                        AppendAttribute(DataEntryXml, columnNode, "id", strcolumnId);
                        AppendAttribute(DataEntryXml, columnNode, "columnlabel", strcolumnLabeltextValue);
                        Acknowledge dateAck = new Acknowledge();
                        if (strcolumnType == "date" && patDetValue.Length > 0)
                        {
                            //convert our gateway stored date into one that's readable in the gateway
                            dateAck = ConvertToGatewayDateFormat(ref patDetValue);
                        }

                        // A failed conversion writes an empty value for this column instead of
                        // the raw date; later columns and questions are not affected.
                        if (dateAck.Code == AcknowledgeCode.Success)
                        {
                            AppendAttribute(DataEntryXml, columnNode, "value", patDetValue);
                        }
                        else
                        {
                            AppendAttribute(DataEntryXml, columnNode, "value", "");
                        }


                        dataEntryTableRowNode.AppendChild(columnNode);
                    }
                    //append the row node to the tableNode
                    dataPatientEntryNode.AppendChild(dataEntryTableRowNode);
                    count++;
                }
                //appendthe dataEntryTableNode to the DataEntryXmlDoc
                DataEntryXml.DocumentElement.AppendChild(dataPatientEntryNode);
            }
            return Acknowledgement;
        }

        /// <summary>
        /// Finds, among the records under ParentNodePatInfo, the one whose first RecordedDate at
        /// any depth is latest. The node is first copied into its own document, so the records are
        /// the children of that copy's root; when a whole XmlDocument is passed, they are the
        /// children of its root element. patDetNode returns the winning record, which belongs to
        /// the copy, and patDetValue the text of its strProperty element, or "" when strProperty is
        /// empty or that element is missing. Records without a RecordedDate are skipped, and a date
        /// DateTime.Parse rejects throws out of this method.
        /// </summary>
        private Acknowledge GetMostRecentValue(XmlNode ParentNodePatInfo, XmlNamespaceManager tpiNameSpaceManager, string strProperty, out string patDetValue, out XmlNode patDetNode)
        {
            string recordedDatetxt, dateValueTxt, mostRecentValue;
            /****************************************************************************************************
             * Name: GetMostRecentValue()
             * 
             * Description: This function will go through the given nodepatInfo and retrieve the most recent 
			 * or recently updated value for all the properties.
			 * 
			 * *****************************************************************************************************/
			DateTime baseDateTime, testDateTime;
            XmlNode recordedDateNode;
			XmlNode PropertyNode;

			XmlDocument PatientDetailsDoc = new XmlDocument();
			//loop through all the nodes and Replace the value for the strProperty to incorporate the most 
			//recently recorded value.
			dateValueTxt = "";
            mostRecentValue = "";
            patDetNode = null;
			Acknowledgement = NodeToXmlDocument(ParentNodePatInfo, ref PatientDetailsDoc);
				
            if (Acknowledgement.Code == AcknowledgeCode.Success)
			{
                if (PatientDetailsDoc.DocumentElement.ChildNodes != null)
                {
                    //go through each of the patient detail records finding the more recent date or most recently updated value
                    foreach (XmlNode EachPatRecordNode in PatientDetailsDoc.DocumentElement.ChildNodes)
                    {
                        recordedDateNode = EachPatRecordNode.SelectSingleNode("descendant::tpi:RecordedDate",tpiNameSpaceManager);
                        if (recordedDateNode != null)
                        { 
                            recordedDatetxt = recordedDateNode.InnerText;
                            //first record in as our starting values
                            if (EachPatRecordNode == PatientDetailsDoc.DocumentElement.FirstChild)
                            {
                                // The first child seeds the running best date, value and record
                                // and is then compared with itself, which changes nothing. Later
                                // records replace the best only when strictly later, so a tie
                                // keeps the earlier record; records dated the 1st, 3rd and 2nd of
                                // one month give the second record.
                                dateValueTxt = recordedDatetxt;
                                if (strProperty.Length > 0)
                                {
                                    PropertyNode = EachPatRecordNode.SelectSingleNode("descendant::tpi:" + strProperty, tpiNameSpaceManager);
                                    if (PropertyNode != null)
                                    {
                                        mostRecentValue = PropertyNode.InnerText;
                                    }
                                }
                                patDetNode = EachPatRecordNode;
                            }

                            // DateTime.Parse uses the current culture, so the same RecordedDate
                            // text can be read differently under different culture settings.
                            baseDateTime = DateTime.Parse(recordedDatetxt);
                            testDateTime = DateTime.Parse(dateValueTxt);
                            if (baseDateTime > testDateTime)
                            {
                                dateValueTxt = recordedDatetxt;
                                if (strProperty.Length > 0)
                                {
                                    PropertyNode = EachPatRecordNode.SelectSingleNode("descendant::tpi:" + strProperty, tpiNameSpaceManager);
                                    if (PropertyNode != null)
                                    {
                                        mostRecentValue = PropertyNode.InnerText;
                                    }
                                }
                                patDetNode = EachPatRecordNode;
                            }
                        }
                    }
                }
			}
            patDetValue = mostRecentValue;
			return Acknowledgement;
		}

        /// <summary>
        /// Builds this question's filter templates into a copy of the filter stylesheet, then
        /// applies that copy to the selected patient-details node on its own, giving the surviving
        /// records in FilteredPatientXml. Sorting and the row limit are applied afterwards by the
        /// caller.
        /// </summary>
        private Acknowledge applyFilters(XmlDocument patientDetailsXml, XmlNamespaceManager tpiNSManager, XmlDocument prepopulationXml, XmlDocument filterStylesheetXml,
            XmlDocument filterSortStylesheetxml, XmlDocument protocolXml, string strQuestionId, XmlNode nodePatInfo,
            string applicationName, out XmlDocument FilteredPatientXml)
        {
            /***************************************************************************************************
            // If the question has a filter, create the filter xslt and apply it to the fullpatient details xml
*****************************************************************************************************/
            XPathDocument singlePatInfoXmlDoc = null;
            FilteredPatientXml = null;
            // With no node there is nothing to filter; the code is set here and the stylesheet and
            // transform steps are skipped.
            if (nodePatInfo == null)
            {
                Acknowledgement.Code = (int)ErrorEnum.ErrorSelectingPatientDetailsFromXml;
                Acknowledgement.UserMsg = "The patient details node is not available to apply the filters to.";
            }
            if (Acknowledgement.Code == AcknowledgeCode.Success)
            {
                // The question's templates go into its own copy of the filter stylesheet, so the
                // transform applies this question's filters only.
                filterStylesheetXml = (XmlDocument)filterStylesheetXml.CloneNode(true);
                Acknowledgement = CreateFilterStylesheet(protocolXml, strQuestionId, prepopulationXml, filterStylesheetXml, applicationName);
                if (Acknowledgement.Code == AcknowledgeCode.Success)
                {
                    // The node's markup becomes the transform input, so the stylesheet sees that
                    // node as the root element and its templates work on this record set rather
                    // than on the whole patient details.
                    Acknowledgement = ConvertXmlToXPathDocument(nodePatInfo.OuterXml, out singlePatInfoXmlDoc);
                }
                if (Acknowledgement.Code == AcknowledgeCode.Success)
                {
                    Acknowledgement = Transform(singlePatInfoXmlDoc, filterStylesheetXml, out FilteredPatientXml);
                }
            }
            return Acknowledgement;
        }

		/// <summary>
		/// Parses XML text into an XPathDocument, the read-only form Transform takes as input;
		/// malformed text sets ErrorLoadingXml on the shared object and leaves objXpathDoc null.
		/// </summary>
		private Acknowledge ConvertXmlToXPathDocument(string xml, out XPathDocument objXpathDoc)
		{
			objXpathDoc = null;
			string errMsg;

			//load the patient details xml into the XmlObjectModel
			try
			{
				StringReader objSR = new StringReader(xml);
				objXpathDoc = new XPathDocument(objSR);
			}
			catch (Exception ex)
			{
				errMsg = "An error occurred loading the xml into the xpathdocument object. Detail:" + ex.Message;
				Acknowledgement.Code = (int)ErrorEnum.ErrorLoadingXml;
				Acknowledgement.Source = ex.Source;
				Acknowledgement.Detail = errMsg;
			}
			return Acknowledgement;
		}

		/// <summary>
		/// A question counts as filtered when a filter element sits two levels below one of its
		/// direct filters children of type Generic, as in filters/filtergroup/filter; a filters
		/// element holding only a count attribute gives false.
		/// </summary>
		private Acknowledge checkQuestionForFilters(XmlNode questionNode, out Boolean HasFilters)
		{
			HasFilters=false;
			XmlNodeList objNodeList = null;
			try
			{
				objNodeList = questionNode.SelectNodes("filters[@type='Generic']/*/filter");
			}
			catch (Exception ex)
			{
				Acknowledgement.Code = (int)ErrorEnum.ErrorSelectingGenericFiltersForQuestion;
				Acknowledgement.Detail = "Error checking for question's generic filters: " + ex.Message;
			}

			if (Acknowledgement.Code == AcknowledgeCode.Success)
			{
				if (objNodeList != null)
				{
					HasFilters = objNodeList.Count > 0;
				}
			}

			return Acknowledgement;
		}

		//this function checks for a question type that has a patient info to be selected in conjunction with an option.
		private bool isOptionGroup(string strQuestionType)
		{
			// Radio and select questions always take the object-and-property lookup in
			// CreateDataEntryXml, and the node found for them is mapped to an option value instead
			// of being written as text.
			return strQuestionType == "radio" || strQuestionType == "select";
		}
		private bool isTable(string strQuestionType)
		{
			// Table questions always take the object-only lookup and are written by
			// CreateDataEntryXmlNodeForTable as rows and columns.
			return strQuestionType == "table" || strQuestionType == "dynaTable";
		}

		//this function gets the "value" attribute of a patdetinfo node's corresponding "option" in the question's node
        private Acknowledge GetOptionValue(XmlNode questionNode,  XmlNode nodePatInfo,
            XmlNamespaceManager NSManager, out string strValue)
		{
			// Maps a patient-details record to the value attribute of one of the question's option
			// elements. If a Generic filters element exists anywhere below the question, the
			// record's Code and Scheme decide: the code is tested against the regex filters of the
			// filter group for that scheme, and the first match picks its enclosing option.
			// Otherwise the option whose text or value attribute equals the record's text is
			// chosen. No match gives "".
			strValue = "";
			string errMsg;
			try
			{

                //  there are two different ways for identifying a method when selecting an option value.
                //  1. by the code part of the patDetNode pair of scheme and code. ie. using generic filter
                //  2. by the text or value of the patDetNode.

                //  byMethod 1.   generic filter
                string strXPath = "descendant::filters[@type='Generic']";
                XmlNodeList filterNodeList = questionNode.SelectNodes(strXPath);
                if (filterNodeList != null && filterNodeList.Count > 0)
                {
                    XmlNode patDetCodedValueParent, Option;
                    string codeValue;
                    string schemeValue;
                    strXPath = "descendant::tpi:Code";
                    // A record holds its own Code and Scheme; a single coded value has them
                    // beside it, under its parent.
                    patDetCodedValueParent = nodePatInfo.SelectSingleNode(strXPath, NSManager) != null ? nodePatInfo : nodePatInfo.ParentNode;
                    // When neither the record nor its parent has a Code below it, SelectSingleNode
                    // returns null; reading InnerText then throws and is reported as
                    // ErrorGettingOptionAttibute.
                    codeValue = patDetCodedValueParent.SelectSingleNode(strXPath, NSManager).InnerText;
                    strXPath = "descendant::tpi:Scheme";
                    schemeValue = patDetCodedValueParent.SelectSingleNode(strXPath, NSManager).InnerText;
                    // The scheme is normalised to a capital first letter and a lower-case rest, so
                    // "ABC" and "abc" both become "Abc" and must be written that way in the
                    // filtergroup scheme attribute. An empty Scheme makes Substring throw, which
                    // is reported as the option error.
                    schemeValue = schemeValue.Substring(0,1).ToUpper() + schemeValue.Substring(1,schemeValue.Length-1).ToLower();
                    strXPath = "descendant::filters[@type='Generic']/filtergroup[@scheme='" + schemeValue + "']/filter/@value";
                    XmlNodeList patdetRegexNodeList = questionNode.SelectNodes(strXPath);

                    foreach(XmlNode patdetregexAttrib in patdetRegexNodeList)
                    {
                        // Regex.IsMatch searches anywhere in the code unless the pattern is
                        // anchored, so pattern "12" matches code "A123"; filters are tried in
                        // document order and the first match wins.
                        if (System.Text.RegularExpressions.Regex.IsMatch
                                (codeValue, patdetregexAttrib.Value))
                        {
                            //select the corresponding option based on "option/@value
                            strXPath = "ancestor::option";
                            strValue = "";
                            // ancestor::option requires the filter to sit inside an option
                            // element; a matching filter outside any option ends the search with
                            // "".
                            Option = patdetregexAttrib.SelectSingleNode(strXPath);
                            if (Option == null)
                            {
                                break;
                            }
                            strValue = Option.Attributes.GetNamedItem("value").Value;
                            break;
                        }
                    }
                }
                else
                {

                    //  byMethod 2.
                    //select the corresponding option based on the patDetValueNodes's innerTexts
                    string patDetValue = nodePatInfo.InnerText;
                    // The option's text and value are compared with the record's whole InnerText,
                    // so a record with child elements is compared using all their text joined.
                    strXPath = "descendant::option[@text='" + patDetValue + "' or @value='" + patDetValue + "']";
                    XmlNode Option = questionNode.SelectSingleNode(strXPath);
                    if (Option != null)
                    {
                        strValue = Option.Attributes.GetNamedItem("value").Value;
                    }
                }
			}
			catch (Exception ex)
			{
				errMsg = "Problem geting 'option' attribute value. Details: " + ex.Message;
				Acknowledgement.Code = (int)ErrorEnum.ErrorGettingOptionAttibute;
				Acknowledgement.Source = ex.Source;
				Acknowledgement.Detail = errMsg;
			}
			return Acknowledgement;
		}

        /// <summary>
        /// Builds one xsl:template per Generic filters element of the question with this id and
        /// inserts it into filterStylesheetXml through AppendToStylesheet. Each template matches
        /// the text the prepopulation map gives under node for the question's object, and its test
        /// joins filter groups with "or" and, inside a group, joins the scheme check and each
        /// property condition with "and". Groups whose system attribute names another application
        /// are left out.
        /// </summary>
        private Acknowledge CreateFilterStylesheet(XmlDocument protocolXml, string questionId, XmlDocument prepopulationXml, XmlDocument filterStylesheetXml,
            string strTpaName)
        {
            /********************************************************************************************
            // If the question has a filter, create the filter xslt and apply it to the fullpatient details xml
            // generic handling of maritalstatus, smokingstatus, gender, and other optiongroup questiontypes where the only 
            // filtering is based on matching with optionvalue/patdetinfoxpath.
            ************************************************************************************************/
            XmlNodeList genericFilterNodes, filterGroupNodes;
            string xpath;
            string strPropertyValue = "";
            string patdetInfo;
            string strOperator, strValueValue, strSchemeValue, strSystemValue;
            string singleFilter= "";
            int count;
            genericFilterNodes = null;
            xpath = "/descendant::question[@id='" + questionId + "']/filters[@type='Generic']";
            try
            {
                genericFilterNodes = protocolXml.DocumentElement.SelectNodes(xpath);
            }
            catch (Exception ex)
            {
                Acknowledgement.Detail="Problem retrieving the filters nodes from the protocol xml. Details: " + ex.Message;
                Acknowledgement.Code = (int)ErrorEnum.ErrorRetrievingFiltersCollection;
                Acknowledgement.Source= ex.Source;
            }
            if (Acknowledgement.Code == AcknowledgeCode.Success)
            {
                if (genericFilterNodes != null)
                {
                    //for each 'filter' element
                    foreach (XmlNode filterNode in genericFilterNodes)
                    {
                        try
                        {
                            // The object is taken from the question that owns this filters
                            // element; a missing attribute throws, and break stops building
                            // templates with ErrorRetrievingObjectAttributeValue.
                            patdetInfo = filterNode.ParentNode.Attributes.GetNamedItem("object").Value;
                        }
                        catch (Exception ex)
                        {
                            Acknowledgement.Code = (int)ErrorEnum.ErrorRetrievingObjectAttributeValue;
                            Acknowledgement.Source = ex.Source;
                            Acknowledgement.Detail = "Problem retrieving the 'object' attribute value from the 'question' node in the protocol xml. Details: " + ex.Message;
                            break;
                        }

                        // The text of the node child of the map's question with this object
                        // becomes the template's match pattern; a missing entry throws on
                        // InnerText and is reported as ErrorRetrievingNodeInnerText.
                        xpath = "//question[@object='" + patdetInfo + "']/node";
                        try
                        {
                            patdetInfo = prepopulationXml.SelectSingleNode(xpath).InnerText;
                        }
                        catch (Exception ex)
                        {
                            Acknowledgement.Code = (int)ErrorEnum.ErrorRetrievingNodeInnerText;
                            Acknowledgement.Source = ex.Source;
                            Acknowledgement.Detail = ex.Message;
                            break;
                        }
                        // Each child of the filters element is one filter group, whose scheme and
                        // system attributes are read below.
                        filterGroupNodes = filterNode.ChildNodes;
                        foreach (XmlNode filterSetItem in filterGroupNodes)
                        {
                            //check for scheme or/and system identifiers
                            strSchemeValue = "";
                            strSystemValue = "";
                            count= filterSetItem.Attributes.Count;
                            if (count > 0)
                            {
                                if (filterSetItem.Attributes.GetNamedItem("scheme") != null)
                                {
                                    strSchemeValue = filterSetItem.Attributes.GetNamedItem("scheme").Value;
                                }
                                if (filterSetItem.Attributes.GetNamedItem("system") != null)
                                {
                                    strSystemValue = filterSetItem.Attributes.GetNamedItem("system").Value;
                                }
                            }
                            // A group applies when it has no system attribute or its system equals
                            // strTpaName ignoring case; ProcessDetails supplies applicationName as
                            // that name.
                            if (strSystemValue.ToLower() == strTpaName.ToLower() || strSystemValue == "")
                            {
                                // For a group with scheme "Abc" and one equals condition on
                                // property "Status" with value "A", the group text grows to
                                // "(SchMatObj:SchemeMatch(string(descendant::tpi:Scheme/text()),
                                // 'Abc') and tpi:Status='A' and " before its trailing " and " is
                                // removed.
                                singleFilter += "(";
                                if (strSchemeValue != "")
                                {
                                    singleFilter += "SchMatObj:SchemeMatch(string(descendant::tpi:Scheme/text()), '" + strSchemeValue + "') and ";
                                }
                                foreach (XmlNode filterSetChildNode in filterSetItem.ChildNodes)
                                {
                                    strValueValue = "";
                                    strOperator = "";
                                    strPropertyValue = "";
                                    // Each condition element supplies property, comparison and
                                    // value attributes; other attributes are ignored and a missing
                                    // one stays "".
                                    foreach (XmlAttribute filterSetAttribNode in filterSetChildNode.Attributes)
                                    {
                                        switch (filterSetAttribNode.Name)
                                        {
                                            case "property":
                                                strPropertyValue = filterSetAttribNode.Value;
                                                break;
                                            case "comparison":
                                                strOperator = filterSetAttribNode.Value;
                                                break;
                                            case "value":
                                                strValueValue = filterSetAttribNode.Value;
                                                break;
                                        }
                                    }
                                    //extract the operator & the following attribute values.
                                    if (strPropertyValue != "[count]")
                                    {
                                        // A property of "[count]" adds no condition here, and a
                                        // comparison not listed below adds nothing either.
                                        switch (strOperator)
                                        {
                                            case "equals":
                                                // "tpi:" plus the property is a child step from the
                                                // matched node, whereas the days and pattern forms
                                                // search all descendants.
                                                singleFilter += "tpi:" + strPropertyValue + "='" + strValueValue + "' and ";
                                                break;
                                            case "notequals":
                                                singleFilter += "tpi:" + strPropertyValue + "!='" + strValueValue + "' and ";
                                                break;
                                            case "lessthan":
                                                // XPath 1.0 applies <, >, <= and >= as numeric
                                                // comparisons, so these four tests convert the
                                                // element text and the value to numbers, and text
                                                // that is not a number makes the test false; equals
                                                // and notequals compare strings.
                                                singleFilter += "tpi:" + strPropertyValue + "<'" + strValueValue + "' and ";
                                                break;
                                            case "atleast":
                                                singleFilter += "tpi:" + strPropertyValue + ">='" + strValueValue + "' and ";
                                                break;
                                            case "morethan":
                                                singleFilter += "tpi:" + strPropertyValue + ">'" + strValueValue + "' and ";
                                                break;
                                            case "atmost":
                                                singleFilter += "tpi:" + strPropertyValue + "<='" + strValueValue + "' and ";
                                                break;
                                            case "days":
                                                singleFilter += "DatMatObj:DateMatch('" + strValueValue + "', string(descendant::tpi:" + strPropertyValue + "/text())) and ";
                                                break;
                                            case "pattern":
                                                singleFilter += "RegExpObj:RegexMatch('" + strValueValue + "', string(descendant::tpi:" + strPropertyValue + "/text())) and ";
                                                break;
                                            case "notpattern":
                                                singleFilter += "not(RegExpObj:RegexMatch('" + strValueValue + "', string(descendant::tpi:" + strPropertyValue + "/text()))) and ";
                                                break;
                                        }
                                    }
                                }
                            }
                            // Removing five characters drops the trailing " and ", then ") or "
                            // closes the group; in the example above this gives
                            // "(SchMatObj:SchemeMatch(string(descendant::tpi:Scheme/text()),
                            // 'Abc') and tpi:Status='A') or ".
                            if (singleFilter.Length > 0)
                            {
                                //removing the and at the end not needed in or clause
                                singleFilter = singleFilter.Remove(singleFilter.Length - 5, 5) + ") or ";
                            }
                        }
                        // After the last group, removing four characters drops the final " or ",
                        // so two groups G1 and G2 end as "(G1) or (G2)".
                        if (singleFilter.Length > 0)
                        {
                            //base clause could be and
                            singleFilter = singleFilter.Remove(singleFilter.Length - 4, 4);
                        }
                        // One template is added per filters element, and singleFilter is cleared
                        // so the next filters element starts a fresh test.
                        Acknowledgement = AppendToStylesheet(singleFilter, patdetInfo, ref filterStylesheetXml);
                        singleFilter = "";
                    }
                }
                else
                {
                    Acknowledgement.Code = (int)ErrorEnum.ErrorRetrievingFiltersCollection;
                }
            }
            return Acknowledgement;
        }

        
        /// <summary>
        /// Creates a namespace-less attribute with the given name and value and appends it to
        /// xmlNode; XmlAttributeCollection.Append replaces an existing attribute of the same name.
        /// A null node or any other failure sets ProblemCreatingOrAppendingAttributeNode on the
        /// shared object, which is also the return value.
        /// </summary>
        private Acknowledge AppendAttribute(XmlDocument xmlDoc, XmlNode xmlNode ,string strName, string strValue)
        {
            string errMsg;
            {
                try
                {
                    XmlAttribute objXA = xmlDoc.CreateNode(XmlNodeType.Attribute, strName, "") as XmlAttribute;
                    objXA.Value = strValue;
                    xmlNode.Attributes.Append(objXA);
                }
                catch (Exception ex)
                {
                    errMsg = "Problem appending or creating attribute node: " + strName + ". Details: " + ex.Message;
                    Acknowledgement.Code = (int)ErrorEnum.ProblemCreatingOrAppendingAttributeNode;
                    Acknowledgement.Source = ex.Source;
                    Acknowledgement.Detail = errMsg;
                }
            }
            return Acknowledgement;
        }

		/// <summary>
		/// Parses the text with the DateTime type converter, which uses the current culture, and
		/// formats it as two-digit day, abbreviated month name and four-digit year joined by '-';
		/// the DateTime given to GetConverter only selects the converter type. Nothing here catches
		/// a parse failure, so it reaches the caller.
		/// </summary>
		private string DateConvert(string date)
		{
			string strDate;
			DateTime dtBase = 
				(DateTime)(TypeDescriptor.GetConverter(new DateTime(1990, 5, 6)).ConvertFrom(date)); 
			strDate = string.Format("{0:dd-MMM-yyyy}",dtBase);
			return strDate;
		}
		#endregion
	}
}
