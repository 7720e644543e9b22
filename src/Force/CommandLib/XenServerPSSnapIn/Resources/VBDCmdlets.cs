/*
 * Five PowerShell cmdlets, each writing one field of a XenServer VBD: its other-config map, its
 * QoS algorithm parameters, its QoS algorithm type, its type, or whether it is unpluggable. Every
 * ProcessRecord follows the same path. It first obtains a session and the session collection
 * through CommonCmdletFunctions.GetXenSession. It then narrows the loosely typed VBD argument to
 * an opaque reference and checks the value argument. Finally it makes one XenAPI setter call
 * guarded by ShouldProcess. The collection is written back with SetXenServerSessions only when
 * that call returns normally, and setter failures are either rethrown unchanged or wrapped in a
 * terminating ErrorRecord, depending on best-effort mode.
 */
using System;
using System.Collections;
using XenAPI;
using System.Management.Automation;
namespace Obrotro.XenServer.Commands {
    /// <summary>
    /// Writes a Hashtable into the VBD's other-config field; SupportsShouldProcess makes -WhatIf
    /// and -Confirm available, and they are checked just before the XenAPI call.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "XenServer:VBD.OtherConfig", SupportsShouldProcess = true)]
    public class SetXenServerVBD_OtherConfigCommand : PSCmdlet {

        /// <summary>
        /// Backing field for the -BestEffort switch; the catch block in ProcessRecord reads it
        /// together with a session variable of the same name.
        /// </summary>
        private bool bestEffort;

        #region Parameter bestEffort
        
        [Parameter]
        public SwitchParameter BestEffort
        {
            get { return bestEffort; }
            set { bestEffort = value; }
        }
        #endregion

        
        #region Parameter Session

        /// <summary>
        /// Passed by ref to GetXenSession, so that helper can write a value back into this field;
        /// it starts as null when -Url is not given.
        /// </summary>
        private string url = null;
        [Parameter]
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        /// Handed to GetXenSession with Port when a session has to be chosen or opened; the alias
        /// lets callers write -svr.
        /// </summary>
        private string server = null;
        [Alias("svr")]
        [Parameter]
        public string Server 
        {
            get { return server; }
            set { server = value; }
        }

        /// <summary>
        /// Defaults to 443, the standard HTTPS port, and is passed unchanged to GetXenSession.
        /// </summary>
        private int port = 443;
        [Parameter]
        public int Port
        {
            get { return port; }
            set { port = value; }
        }
        #endregion

        /// <summary>
        /// Typed as object so one parameter accepts a VBD record, a XenRef&lt;VBD&gt;, an
        /// opaque-ref string, a uuid string or a Guid, any of them possibly wrapped in a PSObject;
        /// ProcessRecord reduces all of these to an opaque reference.
        /// </summary>
        object _vBD = null;
        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public object VBD
        {
            get { return _vBD; }
            set { _vBD = value; }
        }

        /// <summary>
        /// Converted by ConvertHashTableToDictionary&lt;string, string&gt; into the dictionary type
        /// the setter takes; ProcessRecord stops with InvalidArgument when it is null.
        /// </summary>
        Hashtable _otherConfig = null;
        [Parameter(Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public Hashtable OtherConfig
        {
            get { return _otherConfig; }
            set { _otherConfig = value; }
        }

        /// <summary>
        /// Runs once per pipeline input. The session comes first because a uuid lookup needs it,
        /// the VBD is resolved before the value is checked, and the session collection is saved
        /// only after a successful set.
        /// </summary>
        protected override void ProcessRecord()
        {
            XenServerSessions sessions;
            // The out parameter yields the collection that SetXenServerSessions writes back at the
            // end; the session returned here is used for both the uuid lookup and the set call.
            Session session = CommonCmdletFunctions.GetXenSession(this, out sessions, ref url, this.Server, this.Port);

        	XenRef<XenAPI.VBD> __vBD;
            string opaque_ref; 
            if (VBD == null)
            {
                // ThrowTerminatingError stops the cmdlet, so everything below may assume VBD is
                // non-null.
                ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("Parameter \"VBD\" must be set"), "", ErrorCategory.InvalidArgument, VBD));
            }

            opaque_ref = null;
            if (VBD is PSObject)
            {
                // Binding from the pipeline or by property name can deliver the value inside a
                // PSObject; unwrapping it first lets the type tests below see the real object.
                VBD = ((PSObject)VBD).BaseObject;
            }
            if (VBD is XenAPI.VBD)
            {
                // A full VBD record already holds its server reference, so no round trip to the
                // server is needed.
                opaque_ref = ((XenAPI.VBD)VBD).opaque_ref;
            }
            else if (VBD is XenRef<XenAPI.VBD>)
            {
                opaque_ref = ((XenRef<XenAPI.VBD>)VBD).opaque_ref;
            }
            else if (VBD is string && CommonCmdletFunctions.IsOpaqueRef((string)VBD))
            {
                // Opaque-ref strings are tested before uuids, so any string that IsOpaqueRef
                // accepts is used as-is, with no lookup.
                opaque_ref = (string)VBD;
            }
            else if ((VBD is string && CommonCmdletFunctions.IsUuid((string)VBD)) || VBD is System.Guid)
            {
                // A Guid is turned into its string form, lowercase hex in 8-4-4-4-12 groups, so
                // Guids and uuid strings share the get_by_uuid path below.
                if (VBD is System.Guid)
                    VBD = ((System.Guid)VBD).ToString();
                __vBD = XenAPI.VBD.get_by_uuid(session, (string)VBD);
                // The lookup result is only trusted if its opaque_ref passes IsOpaqueRef;
                // otherwise the uuid is reported as not existing and the cmdlet stops with
                // InvalidArgument.
                if (!CommonCmdletFunctions.IsOpaqueRef(__vBD.opaque_ref))
                {
                    ThrowTerminatingError(new ErrorRecord(new System.ArgumentException(String.Format("XenAPI.VBD with uuid {0} does not exist", VBD)), "", ErrorCategory.InvalidArgument, VBD));
                }
                opaque_ref = __vBD.opaque_ref;
            }
            else if (VBD is string)
            {
                // A string that is neither an opaque ref nor a uuid is refused here, since VBDs
                // are not looked up by name label.
                ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("XenAPI.VBD does not support get_by_name_label and VBD is neither a uuid or an opaque ref"), "", ErrorCategory.InvalidArgument, VBD));
            }
            else if (VBD == null)
            {
                opaque_ref = "";
            }
            else
            {
                // Any other type, for example an integer or an array, ends the cmdlet with
                // InvalidArgument.
                ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("VBD must be of type XenAPI.VBD, XenRef<XenAPI.VBD>, Guid or string"), "", ErrorCategory.InvalidArgument, VBD));
            }

            if (OtherConfig == null)
            {
                // Checked only after the VBD is resolved, so when both arguments are bad the VBD
                // problem is the one reported.
                ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("Parameter \"OtherConfig\" must be set"), "", ErrorCategory.InvalidArgument, OtherConfig));
            }          

            // The target shown by -WhatIf and -Confirm is the resolved opaque reference, not the
            // uuid or object the caller passed. When ShouldProcess returns false, nothing is sent
            // and the session collection is not saved.
            if (ShouldProcess(opaque_ref, "VBD.set_other_config"))
            {
                try
                {
                    // The Hashtable is converted right at the call, so a conversion failure is
                    // caught and handled like a server error.
                    XenAPI.VBD.set_other_config(session, opaque_ref, CommonCmdletFunctions.ConvertHashTableToDictionary<string, string>(OtherConfig));
                }
                catch (Exception e)
                {
                    // Best-effort mode is on when either the session variable BestEffort is true
                    // or the -BestEffort switch was given; GetVariableValue yields the supplied
                    // false when the variable does not exist.
                    bool _bestEffort = (bool)GetVariableValue("BestEffort", false);
                    // Without best-effort mode the original exception propagates unchanged,
                    // keeping its own type and stack trace.
                    if (!_bestEffort && !bestEffort)
                        throw;

                    // In best-effort mode the exception is wrapped in an ErrorRecord with category
                    // InvalidOperation. This is still terminating, so the session save below is
                    // skipped on both failure paths.
                    ThrowTerminatingError(new ErrorRecord(e, "", ErrorCategory.InvalidOperation, null));
                }
                // Reached only after set_other_config returned normally, because both catch paths
                // throw.
                CommonCmdletFunctions.SetXenServerSessions(this, sessions);
            }
        }
    }

    /// <summary>
    /// Same flow as the other-config cmdlet, but writes the VBD's QoS algorithm parameters through
    /// VBD.set_qos_algorithm_params.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "XenServer:VBD.QosAlgorithmParams", SupportsShouldProcess = true)]
    public class SetXenServerVBD_QosAlgorithmParamsCommand : PSCmdlet {

        /// <summary>
        /// Combined with the BestEffort session variable in the catch block to choose between
        /// rethrowing and a wrapped terminating error.
        /// </summary>
        private bool bestEffort;

        #region Parameter bestEffort
        
        [Parameter]
        public SwitchParameter BestEffort
        {
            get { return bestEffort; }
            set { bestEffort = value; }
        }
        #endregion

        
        #region Parameter Session

        /// <summary>
        /// Passed by ref to GetXenSession, so that helper may write back into it.
        /// </summary>
        private string url = null;
        [Parameter]
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        private string server = null;
        [Alias("svr")]
        [Parameter]
        public string Server 
        {
            get { return server; }
            set { server = value; }
        }

        private int port = 443;
        [Parameter]
        public int Port
        {
            get { return port; }
            set { port = value; }
        }
        #endregion

        /// <summary>
        /// Accepts the same forms as the other cmdlets here; ProcessRecord narrows it to an opaque
        /// reference.
        /// </summary>
        object _vBD = null;
        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public object VBD
        {
            get { return _vBD; }
            set { _vBD = value; }
        }

        /// <summary>
        /// Sent as a string-to-string dictionary after conversion; null is rejected once the VBD
        /// has been resolved.
        /// </summary>
        Hashtable _algorithmParams = null;
        [Parameter(Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public Hashtable AlgorithmParams
        {
            get { return _algorithmParams; }
            set { _algorithmParams = value; }
        }

        /// <summary>
        /// Same order as the other-config cmdlet: session, VBD resolution, value check, guarded
        /// set, then session save.
        /// </summary>
        protected override void ProcessRecord()
        {
            XenServerSessions sessions;
            Session session = CommonCmdletFunctions.GetXenSession(this, out sessions, ref url, this.Server, this.Port);

        	XenRef<XenAPI.VBD> __vBD;
            string opaque_ref; 
            if (VBD == null)
            {
                ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("Parameter \"VBD\" must be set"), "", ErrorCategory.InvalidArgument, VBD));
            }

            opaque_ref = null;
            if (VBD is PSObject)
            {
                // Unwrapped before the type tests so that piped objects match XenAPI.VBD or
                // XenRef<VBD>.
                VBD = ((PSObject)VBD).BaseObject;
            }
            if (VBD is XenAPI.VBD)
            {
                opaque_ref = ((XenAPI.VBD)VBD).opaque_ref;
            }
            else if (VBD is XenRef<XenAPI.VBD>)
            {
                opaque_ref = ((XenRef<XenAPI.VBD>)VBD).opaque_ref;
            }
            else if (VBD is string && CommonCmdletFunctions.IsOpaqueRef((string)VBD))
            {
                opaque_ref = (string)VBD;
            }
            else if ((VBD is string && CommonCmdletFunctions.IsUuid((string)VBD)) || VBD is System.Guid)
            {
                if (VBD is System.Guid)
                    VBD = ((System.Guid)VBD).ToString();
                // The uuid lookup uses the session obtained at the top of this method; a Guid has
                // already been replaced by its string form.
                __vBD = XenAPI.VBD.get_by_uuid(session, (string)VBD);
                if (!CommonCmdletFunctions.IsOpaqueRef(__vBD.opaque_ref))
                {
                    ThrowTerminatingError(new ErrorRecord(new System.ArgumentException(String.Format("XenAPI.VBD with uuid {0} does not exist", VBD)), "", ErrorCategory.InvalidArgument, VBD));
                }
                opaque_ref = __vBD.opaque_ref;
            }
            else if (VBD is string)
            {
                ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("XenAPI.VBD does not support get_by_name_label and VBD is neither a uuid or an opaque ref"), "", ErrorCategory.InvalidArgument, VBD));
            }
            else if (VBD == null)
            {
                opaque_ref = "";
            }
            else
            {
                ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("VBD must be of type XenAPI.VBD, XenRef<XenAPI.VBD>, Guid or string"), "", ErrorCategory.InvalidArgument, VBD));
            }

            if (AlgorithmParams == null)
            {
                // Reached only with a resolved VBD; a missing hashtable stops the cmdlet before
                // any request is made.
                ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("Parameter \"AlgorithmParams\" must be set"), "", ErrorCategory.InvalidArgument, AlgorithmParams));
            }          

            if (ShouldProcess(opaque_ref, "VBD.set_qos_algorithm_params"))
            {
                try
                {
                    // Conversion and call share one try block, so a failure in either goes through
                    // the best-effort handling.
                    XenAPI.VBD.set_qos_algorithm_params(session, opaque_ref, CommonCmdletFunctions.ConvertHashTableToDictionary<string, string>(AlgorithmParams));
                }
                catch (Exception e)
                {
                    // GetVariableValue falls back to false, so only an explicit true in the
                    // session or the switch turns on best-effort mode.
                    bool _bestEffort = (bool)GetVariableValue("BestEffort", false);
                    if (!_bestEffort && !bestEffort)
                        throw;

                    ThrowTerminatingError(new ErrorRecord(e, "", ErrorCategory.InvalidOperation, null));
                }
                // Skipped whenever ShouldProcess declines or the set call throws.
                CommonCmdletFunctions.SetXenServerSessions(this, sessions);
            }
        }
    }

    /// <summary>
    /// Writes the VBD's QoS algorithm type as a plain string through VBD.set_qos_algorithm_type,
    /// with the shared resolution and error handling.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "XenServer:VBD.QosAlgorithmType", SupportsShouldProcess = true)]
    public class SetXenServerVBD_QosAlgorithmTypeCommand : PSCmdlet {

        private bool bestEffort;

        #region Parameter bestEffort
        
        [Parameter]
        public SwitchParameter BestEffort
        {
            get { return bestEffort; }
            set { bestEffort = value; }
        }
        #endregion

        
        #region Parameter Session

        private string url = null;
        [Parameter]
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        private string server = null;
        [Alias("svr")]
        [Parameter]
        public string Server 
        {
            get { return server; }
            set { server = value; }
        }

        private int port = 443;
        [Parameter]
        public int Port
        {
            get { return port; }
            set { port = value; }
        }
        #endregion

        object _vBD = null;
        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public object VBD
        {
            get { return _vBD; }
            set { _vBD = value; }
        }

        /// <summary>
        /// Passed through as-is; only null is rejected, so an empty string reaches the server
        /// unchanged.
        /// </summary>
        string _algorithmType = null;
        [Parameter(Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public string AlgorithmType
        {
            get { return _algorithmType; }
            set { _algorithmType = value; }
        }

        /// <summary>
        /// Same sequence as the other setters; only the final value check and XenAPI call differ.
        /// </summary>
        protected override void ProcessRecord()
        {
            XenServerSessions sessions;
            Session session = CommonCmdletFunctions.GetXenSession(this, out sessions, ref url, this.Server, this.Port);

        	XenRef<XenAPI.VBD> __vBD;
            string opaque_ref; 
            if (VBD == null)
            {
                ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("Parameter \"VBD\" must be set"), "", ErrorCategory.InvalidArgument, VBD));
            }

            opaque_ref = null;
            if (VBD is PSObject)
            {
                VBD = ((PSObject)VBD).BaseObject;
            }
            if (VBD is XenAPI.VBD)
            {
                opaque_ref = ((XenAPI.VBD)VBD).opaque_ref;
            }
            else if (VBD is XenRef<XenAPI.VBD>)
            {
                opaque_ref = ((XenRef<XenAPI.VBD>)VBD).opaque_ref;
            }
            else if (VBD is string && CommonCmdletFunctions.IsOpaqueRef((string)VBD))
            {
                opaque_ref = (string)VBD;
            }
            else if ((VBD is string && CommonCmdletFunctions.IsUuid((string)VBD)) || VBD is System.Guid)
            {
                if (VBD is System.Guid)
                    VBD = ((System.Guid)VBD).ToString();
                // A uuid that resolves to something IsOpaqueRef rejects is reported as a missing
                // VBD below.
                __vBD = XenAPI.VBD.get_by_uuid(session, (string)VBD);
                if (!CommonCmdletFunctions.IsOpaqueRef(__vBD.opaque_ref))
                {
                    ThrowTerminatingError(new ErrorRecord(new System.ArgumentException(String.Format("XenAPI.VBD with uuid {0} does not exist", VBD)), "", ErrorCategory.InvalidArgument, VBD));
                }
                opaque_ref = __vBD.opaque_ref;
            }
            else if (VBD is string)
            {
                ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("XenAPI.VBD does not support get_by_name_label and VBD is neither a uuid or an opaque ref"), "", ErrorCategory.InvalidArgument, VBD));
            }
            else if (VBD == null)
            {
                opaque_ref = "";
            }
            else
            {
                ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("VBD must be of type XenAPI.VBD, XenRef<XenAPI.VBD>, Guid or string"), "", ErrorCategory.InvalidArgument, VBD));
            }

            if (AlgorithmType == null)
            {
                // Stops the cmdlet before ShouldProcess runs, so -WhatIf reports nothing for a
                // missing algorithm type.
                ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("Parameter \"AlgorithmType\" must be set"), "", ErrorCategory.InvalidArgument, AlgorithmType));
            }          

            if (ShouldProcess(opaque_ref, "VBD.set_qos_algorithm_type"))
            {
                try
                {
                    // The string goes to the server without local checks; any rejection arrives as
                    // an exception in the catch block.
                    XenAPI.VBD.set_qos_algorithm_type(session, opaque_ref, AlgorithmType);
                }
                catch (Exception e)
                {
                    // Read only after a failure, so the session variable's value at that moment
                    // decides the handling.
                    bool _bestEffort = (bool)GetVariableValue("BestEffort", false);
                    if (!_bestEffort && !bestEffort)
                        throw;

                    ThrowTerminatingError(new ErrorRecord(e, "", ErrorCategory.InvalidOperation, null));
                }
                // Saves the session collection only after the type was set without an exception.
                CommonCmdletFunctions.SetXenServerSessions(this, sessions);
            }
        }
    }

    /// <summary>
    /// Sets the VBD's type from a vbd_type enum value through VBD.set_type, using the same session,
    /// resolution and best-effort handling.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "XenServer:VBD.Type", SupportsShouldProcess = true)]
    public class SetXenServerVBD_TypeCommand : PSCmdlet {

        private bool bestEffort;

        #region Parameter bestEffort
        
        [Parameter]
        public SwitchParameter BestEffort
        {
            get { return bestEffort; }
            set { bestEffort = value; }
        }
        #endregion

        
        #region Parameter Session

        private string url = null;
        [Parameter]
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        private string server = null;
        [Alias("svr")]
        [Parameter]
        public string Server 
        {
            get { return server; }
            set { server = value; }
        }

        private int port = 443;
        [Parameter]
        public int Port
        {
            get { return port; }
            set { port = value; }
        }
        #endregion

        object _vBD = null;
        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public object VBD
        {
            get { return _vBD; }
            set { _vBD = value; }
        }

        /// <summary>
        /// vbd_type is an enum and so a value type: it is never null, ProcessRecord has no presence
        /// check, and when the parameter is not bound its default value is sent.
        /// </summary>
        vbd_type _type;
        [Parameter(Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public vbd_type Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Unlike the Hashtable and string setters, there is no null check between resolution and
        /// the call, because the value cannot be null.
        /// </summary>
        protected override void ProcessRecord()
        {
            XenServerSessions sessions;
            Session session = CommonCmdletFunctions.GetXenSession(this, out sessions, ref url, this.Server, this.Port);

        	XenRef<XenAPI.VBD> __vBD;
            string opaque_ref; 
            if (VBD == null)
            {
                ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("Parameter \"VBD\" must be set"), "", ErrorCategory.InvalidArgument, VBD));
            }

            opaque_ref = null;
            if (VBD is PSObject)
            {
                VBD = ((PSObject)VBD).BaseObject;
            }
            if (VBD is XenAPI.VBD)
            {
                opaque_ref = ((XenAPI.VBD)VBD).opaque_ref;
            }
            else if (VBD is XenRef<XenAPI.VBD>)
            {
                opaque_ref = ((XenRef<XenAPI.VBD>)VBD).opaque_ref;
            }
            else if (VBD is string && CommonCmdletFunctions.IsOpaqueRef((string)VBD))
            {
                opaque_ref = (string)VBD;
            }
            else if ((VBD is string && CommonCmdletFunctions.IsUuid((string)VBD)) || VBD is System.Guid)
            {
                if (VBD is System.Guid)
                    VBD = ((System.Guid)VBD).ToString();
                // Guid and uuid input both end here as strings; the cast is safe because a Guid
                // was converted just above.
                __vBD = XenAPI.VBD.get_by_uuid(session, (string)VBD);
                if (!CommonCmdletFunctions.IsOpaqueRef(__vBD.opaque_ref))
                {
                    ThrowTerminatingError(new ErrorRecord(new System.ArgumentException(String.Format("XenAPI.VBD with uuid {0} does not exist", VBD)), "", ErrorCategory.InvalidArgument, VBD));
                }
                opaque_ref = __vBD.opaque_ref;
            }
            else if (VBD is string)
            {
                ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("XenAPI.VBD does not support get_by_name_label and VBD is neither a uuid or an opaque ref"), "", ErrorCategory.InvalidArgument, VBD));
            }
            else if (VBD == null)
            {
                opaque_ref = "";
            }
            else
            {
                ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("VBD must be of type XenAPI.VBD, XenRef<XenAPI.VBD>, Guid or string"), "", ErrorCategory.InvalidArgument, VBD));
            }


            // The opaque reference is the target named in -WhatIf and -Confirm prompts.
            if (ShouldProcess(opaque_ref, "VBD.set_type"))
            {
                try
                {
                    // The enum value is handed straight to XenAPI, which serializes it for the
                    // request.
                    XenAPI.VBD.set_type(session, opaque_ref, Type);
                }
                catch (Exception e)
                {
                    bool _bestEffort = (bool)GetVariableValue("BestEffort", false);
                    if (!_bestEffort && !bestEffort)
                        throw;

                    // Best-effort failures still terminate the cmdlet, only with a wrapped
                    // InvalidOperation record instead of the raw exception.
                    ThrowTerminatingError(new ErrorRecord(e, "", ErrorCategory.InvalidOperation, null));
                }
                CommonCmdletFunctions.SetXenServerSessions(this, sessions);
            }
        }
    }

    /// <summary>
    /// Sets the VBD's unpluggable flag through VBD.set_unpluggable, using the shared resolution and
    /// error handling.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "XenServer:VBD.Unpluggable", SupportsShouldProcess = true)]
    public class SetXenServerVBD_UnpluggableCommand : PSCmdlet {

        private bool bestEffort;

        #region Parameter bestEffort
        
        [Parameter]
        public SwitchParameter BestEffort
        {
            get { return bestEffort; }
            set { bestEffort = value; }
        }
        #endregion

        
        #region Parameter Session

        private string url = null;
        [Parameter]
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        private string server = null;
        [Alias("svr")]
        [Parameter]
        public string Server 
        {
            get { return server; }
            set { server = value; }
        }

        private int port = 443;
        [Parameter]
        public int Port
        {
            get { return port; }
            set { port = value; }
        }
        #endregion

        object _vBD = null;
        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public object VBD
        {
            get { return _vBD; }
            set { _vBD = value; }
        }

        /// <summary>
        /// A bool with no presence check: when the parameter is not bound, false is sent.
        /// </summary>
        bool _unpluggable;
        [Parameter(Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public bool Unpluggable
        {
            get { return _unpluggable; }
            set { _unpluggable = value; }
        }

        /// <summary>
        /// Same flow again; the flag needs no validation, so the value check step is absent.
        /// </summary>
        protected override void ProcessRecord()
        {
            XenServerSessions sessions;
            Session session = CommonCmdletFunctions.GetXenSession(this, out sessions, ref url, this.Server, this.Port);

        	XenRef<XenAPI.VBD> __vBD;
            string opaque_ref; 
            if (VBD == null)
            {
                ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("Parameter \"VBD\" must be set"), "", ErrorCategory.InvalidArgument, VBD));
            }

            opaque_ref = null;
            if (VBD is PSObject)
            {
                // Unwrapping precedes the type tests so a piped VBD record is recognized directly.
                VBD = ((PSObject)VBD).BaseObject;
            }
            if (VBD is XenAPI.VBD)
            {
                opaque_ref = ((XenAPI.VBD)VBD).opaque_ref;
            }
            else if (VBD is XenRef<XenAPI.VBD>)
            {
                opaque_ref = ((XenRef<XenAPI.VBD>)VBD).opaque_ref;
            }
            else if (VBD is string && CommonCmdletFunctions.IsOpaqueRef((string)VBD))
            {
                opaque_ref = (string)VBD;
            }
            else if ((VBD is string && CommonCmdletFunctions.IsUuid((string)VBD)) || VBD is System.Guid)
            {
                if (VBD is System.Guid)
                    VBD = ((System.Guid)VBD).ToString();
                __vBD = XenAPI.VBD.get_by_uuid(session, (string)VBD);
                // A lookup result that fails IsOpaqueRef ends the cmdlet with a not-exists message
                // naming the uuid.
                if (!CommonCmdletFunctions.IsOpaqueRef(__vBD.opaque_ref))
                {
                    ThrowTerminatingError(new ErrorRecord(new System.ArgumentException(String.Format("XenAPI.VBD with uuid {0} does not exist", VBD)), "", ErrorCategory.InvalidArgument, VBD));
                }
                opaque_ref = __vBD.opaque_ref;
            }
            else if (VBD is string)
            {
                ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("XenAPI.VBD does not support get_by_name_label and VBD is neither a uuid or an opaque ref"), "", ErrorCategory.InvalidArgument, VBD));
            }
            else if (VBD == null)
            {
                opaque_ref = "";
            }
            else
            {
                ThrowTerminatingError(new ErrorRecord(new System.ArgumentException("VBD must be of type XenAPI.VBD, XenRef<XenAPI.VBD>, Guid or string"), "", ErrorCategory.InvalidArgument, VBD));
            }


            if (ShouldProcess(opaque_ref, "VBD.set_unpluggable"))
            {
                try
                {
                    // Sends whatever Unpluggable currently holds, true or the default false.
                    XenAPI.VBD.set_unpluggable(session, opaque_ref, Unpluggable);
                }
                catch (Exception e)
                {
                    // Both sources of best-effort mode are consulted; either being true turns a
                    // raw rethrow into a wrapped terminating error.
                    bool _bestEffort = (bool)GetVariableValue("BestEffort", false);
                    if (!_bestEffort && !bestEffort)
                        throw;

                    ThrowTerminatingError(new ErrorRecord(e, "", ErrorCategory.InvalidOperation, null));
                }
                // Reached only when set_unpluggable completed and ShouldProcess allowed the call.
                CommonCmdletFunctions.SetXenServerSessions(this, sessions);
            }
        }
    }
}
