/*
 * Defines an operation whose work is a design sequence of batch, change-set and operation designs,
 * with input, output and error data plus schema and mapping strings. Initialize needs Project set
 * and creates every child object through the project with this operation's GUID as parent. Copy
 * builds a new operation under the same parent, transfers the settings and strings, rebuilds the
 * design sequence for the new operation and gives it a unique name. XML saving and loading follow
 * the pattern of the other project objects: base class first, then this class's own properties.
 */
namespace Lanrinex {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Xml.Serialization;
  using System.ComponentModel;
  using System.Reflection;
  using global::Lanrinex.Attributes;
  
  /// <summary>
  /// Operation with multi-step design plus input, output and error data. Its schemas and mappings
  /// are LanrinexLargeString objects that the project creates.
  /// </summary>
  public class MultipleOperation : Operation {
  private MultipleMessageInputData _InputData;
  public MultipleMessageInputData InputData{
    get{return _InputData;}
  }
  private MultipleMessageOutputData _OutputData;
  public MultipleMessageOutputData OutputData{
    get{return _OutputData;}
  }
  private MultipleMessageErrorData _ErrorData;
  public MultipleMessageErrorData ErrorData{
    get{return _ErrorData;}
  }
  
  private LanrinexLargeString _InputSchema;
  public LanrinexLargeString InputSchema{
    get{return _InputSchema;}
    set{
      // The setter passes value to CopyFrom on the instance created in Initialize instead of
      // replacing it, so the field keeps its own object and parent. It therefore needs Initialize
      // to have run; the other schema and mapping setters behave the same way.
      _InputSchema.CopyFrom(value);
    }
  }
  public bool IsDocumentUsedFromAnotherTaskAsInput{set;get;}
  
  private MultipleOperationDesignRoot _DesignRoot;
  public MultipleOperationDesignRoot DesignRoot{
    get{return _DesignRoot;}
  }
  
  public string MessageMappingXML{
    get;
    set;
  }
  
  public bool IsDataAvailableToOtherTasks{
    get;
    set;
  }
  
  private LanrinexLargeString _OutputSchema;
  public LanrinexLargeString OutputSchema{
    get{return _OutputSchema;}
    set{
      _OutputSchema.CopyFrom(value);
    }
  }
  private LanrinexLargeString _OutputMappingXml;
  public LanrinexLargeString OutputMappingXML{
    get{return _OutputMappingXml;}
    set{ 
      _OutputMappingXml.CopyFrom(value);
    }
  }
  
  /// <summary>
  /// A public field rather than a property, so getPublicProperties does not see it and it is not
  /// written to XML; Copy transfers it by hand.
  /// </summary>
  public bool IsStandardErrorDataOutputOverridden;
  private LanrinexLargeString _ErrorSchema;
  public LanrinexLargeString ErrorSchema{
    get{return _ErrorSchema;}
    set{
      _ErrorSchema.CopyFrom(value);
    }
  }
  private LanrinexLargeString _ErrorMappingXML;
  public LanrinexLargeString ErrorMappingXML{
    get{return _ErrorMappingXML;}
    set{
      _ErrorMappingXML.CopyFrom(value);
    }
  }
  private Type _selfType = MethodBase.GetCurrentMethod().DeclaringType;
  /// <summary>
  /// Set by Copy to the operation being built; the design copy helpers read its GUID as the parent
  /// for new designs.
  /// </summary>
  private MultipleOperation _copyTarget;
  
    internal MultipleOperation(){
    }
    
    internal override void Initialize()
    {
      base.Initialize();
      _InputData = Project.CreateMultipleMessageInputData(GUID);
      _OutputData = Project.CreateMultipleMessageOutputData(GUID);
      _ErrorData = Project.CreateMultipleMessageErrorData(GUID);
      // Each string is a separate project object parented to this operation, which the copy-into
      // setters above rely on.
      _OutputMappingXml = Project.CreateLargeString(GUID);
      _ErrorMappingXML = Project.CreateLargeString(GUID);
      _ErrorSchema = Project.CreateLargeString(GUID);
      _OutputSchema = Project.CreateLargeString(GUID);
      _InputSchema = Project.CreateLargeString(GUID);
      _DesignRoot = Project.CreateMultipleOperationDesignRoot(GUID);
    }

    public override string GetOutputContentType () {
      // Null when the output data has no document source.
      return OutputData.DocumentSource?.GetOutputContentType();
    }

    internal override IEnumerable<LanrinexObjectProperty> WriteXmlElementSax() {
      foreach(LanrinexObjectProperty p in base.WriteXmlElementSax()) {
        yield return p;
      }
      foreach(LanrinexObjectProperty p in writePublicPropertiesSax(_selfType)) {
        yield return p;
      }
    }    
    protected override void OnElementSax(string name) {
      if (AssignPropertyFromReaderSax(_selfType, name)) {
      } else {
        base.OnElementSax(name);
      }
    }
    
    
    protected override void OnAttributeSax(string name, string value) {
      if (AssignPropertyFromAttributeSax(_selfType, name, value)) {
      } else {
        base.OnAttributeSax(name, value);
      }
    }

    public MultipleOperation Copy() {
      MultipleOperation copiedOperation = Project.CreateMultipleOperation(this.Parent);
      copiedOperation.Available = Available;
      copiedOperation.BatchUrl = BatchUrl;
      copiedOperation.Description = Description;
      // Must be set before CopyDesignRootSequence, which reads _copyTarget.GUID; afterwards the
      // field keeps pointing at the most recent copy.
      _copyTarget = copiedOperation;
      copiedOperation.DesignRoot.Sequence.AddRange(CopyDesignRootSequence());
      copiedOperation.ErrorData.DataStructureXML = ErrorData.DataStructureXML;
      copiedOperation.ErrorData.IsStandardErrorDataOutputOverriden = ErrorData.IsStandardErrorDataOutputOverriden;
      copiedOperation.ErrorData.MessageMappingXML = ErrorData.MessageMappingXML;
      // Goes through the copy-into setter, so the new operation keeps its own LanrinexLargeString
      // and only receives this one's through CopyFrom.
      copiedOperation.ErrorMappingXML = ErrorMappingXML;
      copiedOperation.ErrorSchema = ErrorSchema;
      copiedOperation.InputData.DataStructureXML = InputData.DataStructureXML;
      copiedOperation.InputData.UseDocumentFromAnotherTaskAsInput = InputData.UseDocumentFromAnotherTaskAsInput;
      copiedOperation.InputSchema = InputSchema;
      copiedOperation.IsDataAvailableToOtherTasks = IsDataAvailableToOtherTasks;
      copiedOperation.IsDocumentUsedFromAnotherTaskAsInput = IsDocumentUsedFromAnotherTaskAsInput;
      copiedOperation.IsStandardErrorDataOutputOverridden = IsStandardErrorDataOutputOverridden;
      copiedOperation.MessageMappingXML = MessageMappingXML;
      // SetName depends only on this operation's Name and the names of the project's multiple
      // operations.
      copiedOperation.Name = SetName();
      copiedOperation.OutputData.DataStructureXML = OutputData.DataStructureXML;
      copiedOperation.OutputData.DocumentSource = OutputData.DocumentSource;
      copiedOperation.OutputData.MessageMappingXML = OutputData.MessageMappingXML;
      copiedOperation.OutputData.NoDataIsOutput = OutputData.NoDataIsOutput;
      copiedOperation.OutputData.OutputDocumentsFromMessage = OutputData.OutputDocumentsFromMessage;
      copiedOperation.OutputMappingXML = OutputMappingXML;
      copiedOperation.OutputSchema = OutputSchema;
      copiedOperation.SupportsBatchProcessing = SupportsBatchProcessing;
      return copiedOperation;
      }

    // Copy the Name and prepend a string until the name is unique across all project multiple operations.
    private string SetName() {
      string newName = Name;
      bool nameIsNotUnique = true;
      while(nameIsNotUnique == true) {
        nameIsNotUnique = false;
        // The prefix accumulates on each pass. With prefix P and name "Op", the first try is
        // P+"Op"; if an operation already has that name, the next try is P+P+"Op", and so on.
        newName = LangaugeConstants.GetStringDefault(17u, "<Copy_of_>") + newName;
        foreach(MultipleOperation operation in Project.MultipleOperations) {
          // The match is exact, case-sensitive string equality.
          if(operation.Name == newName) {
            nameIsNotUnique = true;
            break;
          }
        }
      }
      return newName;
    }

    private Collection<LanrinexObject> CopyDesignRootSequence() {
      Collection<LanrinexObject> lanrinexObjectCollection = null;
      // The collection accepts the three design types and is parented to the new operation.
      Project.CreateCollection(out lanrinexObjectCollection, new Type[] { typeof(BatchDesign), typeof(ChangeSetDesign), typeof(OperationDesign)}, _copyTarget.GUID );
      if( lanrinexObjectCollection != null ) {
        // there can only be batch, change set and operation design of any length and in any order.
        foreach(LanrinexObject o in this.DesignRoot.Sequence) {
          BatchDesign batchDesign = o as BatchDesign;
          OperationDesign operationDesign = o as OperationDesign;
          // Only two levels below the root are walked: batches may hold change sets and operation
          // designs, and change sets hold operation designs. At the top level only batches and
          // operation designs are matched, and other items at any level are passed over.
          if( batchDesign != null ) {
            BatchDesign copiedBatchDesign = Project.CreateBatchDesign( lanrinexObjectCollection.GUID );
            foreach(LanrinexObject oChildren in batchDesign.Sequence) {
              ChangeSetDesign changeSetDesign = oChildren as ChangeSetDesign;
              OperationDesign operationDesign2 = oChildren as OperationDesign;
              if( changeSetDesign != null ) {
                // Batch and change-set copies are parented to the new collection's GUID, but
                // copied operation designs take the copied operation's GUID.
                ChangeSetDesign copiedChangeSetDesign = Project.CreateChangeSetDesign( lanrinexObjectCollection.GUID );
                foreach(LanrinexObject oChildOperation in changeSetDesign.Sequence) {
                  OperationDesign operationDesign3 = oChildOperation as OperationDesign;
                  if( operationDesign3 != null ) {
                    OperationDesign childOperationDesign = CopyOperationDesign(operationDesign3);
                    copiedChangeSetDesign.Sequence.Add(childOperationDesign);
                  }
                }
                copiedBatchDesign.Sequence.Add(copiedChangeSetDesign);
              } else if( operationDesign2 != null ) {
                OperationDesign mergedOperationDesign = CopyOperationDesign(operationDesign2);
                copiedBatchDesign.Sequence.Add(mergedOperationDesign);
              }
            }
            lanrinexObjectCollection.Add(copiedBatchDesign);
          } else if( operationDesign != null ) {
            OperationDesign mergedOperationDesign = CopyOperationDesign(operationDesign);
            lanrinexObjectCollection.Add(mergedOperationDesign);
          }
        }
      }
      return lanrinexObjectCollection;
    }
    
    // Copy the operation design.
    private OperationDesign CopyOperationDesign(OperationDesign changeSetOperationDesign) {
        // The new design is parented to the copied operation and takes the five design settings
        // from the source by property assignment.
        OperationDesign copiedOperationDesign = Project.CreateOperationDesign(_copyTarget.GUID);
        copiedOperationDesign.AlternativeOutputSchemaRootNodeName = changeSetOperationDesign.AlternativeOutputSchemaRootNodeName;
        copiedOperationDesign.DocumentSource = changeSetOperationDesign.DocumentSource;
        copiedOperationDesign.DocumentSourceMode = changeSetOperationDesign.DocumentSourceMode;
        copiedOperationDesign.MappingXML = changeSetOperationDesign.MappingXML;
        copiedOperationDesign.Operation = changeSetOperationDesign.Operation;
        return copiedOperationDesign;
    }
  }

}
