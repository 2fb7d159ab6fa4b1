/*
 * Wraps a remote SOAP service in a client proxy built on SoapHttpClientProtocol. Each operation
 * packs its arguments, in parameter order, into an object array and passes it with the operation's
 * name to the inherited Invoke or BeginInvoke. Calls that expect a reply cast the first element of
 * the returned array to the declared result type. Most operations lead with the identifiers imei,
 * imsi, did, esn, msisd and registrationId. Every operation has a blocking form and a Begin/End
 * pair, and all of them share the endpoint held in the inherited Url property, which the
 * constructor fills in.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using System;
using System.Web.Services.Protocols;
using System.ComponentModel;

namespace Shared.ProfileAccess {
    
    
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these proxy methods instead of into them.
    /// DesignerCategory("code") makes design-time tools open the class as plain code rather than on
    /// a designer surface. WebServiceBinding names the binding, and the namespace it belongs to,
    /// that every operation below is sent under.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ProfileManagementBinding", Namespace="http://solderiasystems.example/solderia/console/api/smservice.wsdl")]

    [System.Xml.Serialization.SoapIncludeAttribute(typeof(virusSignature))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(firewallRule))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(pointguardRule))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(smsSender))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(virus))]
    public class solderia_profileManagement : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Stores the endpoint in the inherited Url property, which every later Invoke and
        /// BeginInvoke on this instance sends to. A caller can assign Url again after construction
        /// to target another endpoint, as long as this happens before a call starts.
        /// </summary>
        public solderia_profileManagement() {
            // The https scheme makes the underlying HTTP request run over TLS; the operations
            // themselves add no encryption to their arguments.
            this.Url = "https://mobile-security.fennerix.example/solderia/services/smservice";
        }

        /// <summary>
        /// The first attribute argument becomes the SOAPAction header, and RPC style names the
        /// request element after the operation in the urn:profilemanagementservice namespace.
        /// OneWay=true means the client expects no SOAP response, so nothing is returned and the
        /// caller learns nothing about whether the credentials were accepted.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:authenticate", RequestNamespace="urn:profilemanagementservice", OneWay=true)]
        public void authenticate(string username, string password) {
            // The string passed to Invoke must equal this method's name, because the base class
            // looks up the operation's attribute metadata by that name. The array must follow the
            // parameter order, so username goes at index 0 and password at index 1, both sent as
            // ordinary string elements.
            this.Invoke("authenticate", new object[] {
                        username,
                        password});
        }
        
        /// <summary>
        /// Starts the same request without blocking. The callback runs when the request finishes,
        /// and asyncState is handed back unchanged through the returned IAsyncResult's AsyncState.
        /// </summary>
        public System.IAsyncResult Beginauthenticate(string username, string password, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("authenticate", new object[] {
                        username,
                        password}, callback, asyncState);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult returned by Beginauthenticate. It blocks until the request
        /// has finished, and any exception raised while sending is thrown here rather than from the
        /// Begin call.
        /// </summary>
        public void Endauthenticate(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }

        /// <summary>
        /// A second one-way login that sends a single identifier instead of a username and
        /// password. As with authenticate, no reply is read.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:authenticateByUUID", RequestNamespace="urn:profilemanagementservice", OneWay=true)]
        public void authenticateByUUID(string uuid) {
            // A one-element argument array: the single uuid string at index 0.
            this.Invoke("authenticateByUUID", new object[] {
                        uuid});
        }
        
        /// <summary>
        /// The asynchronous form of authenticateByUUID. It returns as soon as the request has been
        /// started.
        /// </summary>
        public System.IAsyncResult BeginauthenticateByUUID(string uuid, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("authenticateByUUID", new object[] {
                        uuid}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the call started by BeginauthenticateByUUID. Because the operation is one-way
        /// there is no result, only a possible exception.
        /// </summary>
        public void EndauthenticateByUUID(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }

        /// <summary>
        /// Unlike the one-way calls, this operation expects a reply, so it also gives a
        /// ResponseNamespace. The return attribute tells the deserializer that the reply element
        /// named body holds the value to be read as deviceProfile.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:getHandsetProfile", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public deviceProfile getHandsetProfile(string imei, string imsi, string did, string esn, string msisd, string registrationId) {
            // Invoke returns the return value followed by any out parameters. There are none here,
            // so the array holds one element, and the six identifiers go out at indices 0 to 5.
            object[] results = this.Invoke("getHandsetProfile", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId});
            // A direct cast: a nil body element yields null, and a value of any other type throws
            // InvalidCastException instead of returning.
            return ((deviceProfile)(results[0]));
        }
        
        /// <summary>
        /// Sends the same six identifiers as getHandsetProfile without blocking; the deviceProfile
        /// is only obtained through EndgetHandsetProfile.
        /// </summary>
        public System.IAsyncResult BegingetHandsetProfile(string imei, string imsi, string did, string esn, string msisd, string registrationId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getHandsetProfile", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId}, callback, asyncState);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult from BegingetHandsetProfile. Any exception from the
        /// exchange, including a SOAP fault, is raised here.
        /// </summary>
        public deviceProfile EndgetHandsetProfile(System.IAsyncResult asyncResult) {
            // EndInvoke blocks if the reply has not arrived yet, then returns the same array shape
            // that Invoke gives.
            object[] results = this.EndInvoke(asyncResult);
            // The same cast as the blocking form, so null and type mismatches behave identically
            // on both paths.
            return ((deviceProfile)(results[0]));
        }

        /// <summary>
        /// Returns a firewallRule array. firewallRule is listed in the SoapInclude attributes on
        /// the class so that the encoded array elements can be mapped back to objects.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:getHandsetFirewallRules", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public firewallRule[] getHandsetFirewallRules(string imei, string imsi, string did, string esn, string msisd, string registrationId) {
            // The same six-identifier argument layout as getHandsetProfile; only the operation
            // name and the result type differ.
            object[] results = this.Invoke("getHandsetFirewallRules", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId});
            // The cast passes a nil reply through as null rather than an empty array, so a caller
            // reading Length needs a null check first.
            return ((firewallRule[])(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form of getHandsetFirewallRules; the rule array arrives through
        /// EndgetHandsetFirewallRules.
        /// </summary>
        public System.IAsyncResult BegingetHandsetFirewallRules(string imei, string imsi, string did, string esn, string msisd, string registrationId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getHandsetFirewallRules", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId}, callback, asyncState);
        }
        
        /// <summary>
        /// Must receive the IAsyncResult from BegingetHandsetFirewallRules; it waits for the reply
        /// and rethrows any failure from the call.
        /// </summary>
        public firewallRule[] EndgetHandsetFirewallRules(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            // Null when the reply element is nil, exactly as in the blocking form.
            return ((firewallRule[])(results[0]));
        }

        /// <summary>
        /// Returns a pointguardRule array, which is also registered through SoapInclude so its
        /// elements can be decoded.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:getHandsetPointguardRules", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public pointguardRule[] getHandsetPointguardRules(string imei, string imsi, string did, string esn, string msisd, string registrationId) {
            // Sends the six identifiers in the same order as the other rule and profile queries.
            object[] results = this.Invoke("getHandsetPointguardRules", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId});
            // As with the firewall rules, a nil reply gives null and not an empty array.
            return ((pointguardRule[])(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form; pair it with EndgetHandsetPointguardRules to get the rules.
        /// </summary>
        public System.IAsyncResult BegingetHandsetPointguardRules(string imei, string imsi, string did, string esn, string msisd, string registrationId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getHandsetPointguardRules", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId}, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until the BegingetHandsetPointguardRules request completes, then rethrows any
        /// failure or returns the reply array.
        /// </summary>
        public pointguardRule[] EndgetHandsetPointguardRules(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            // The same cast as the blocking form, so both paths return identical values for the
            // same reply.
            return ((pointguardRule[])(results[0]));
        }

        /// <summary>
        /// A one-way report that carries eleven string arguments, so nothing is returned.
        /// detectedDateTime is a string, so its format is whatever the caller built, because no
        /// date conversion happens here.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:reportHandsetVirus", RequestNamespace="urn:profilemanagementservice", OneWay=true)]
        public void reportHandsetVirus(string imei, string imsi, string did, string esn, string msisd, string registrationId, string version, string filename, string firmware, string detectedDateTime, string productId) {
            // Eleven elements in parameter order: the six identifiers at 0 to 5, then version,
            // filename, firmware, detectedDateTime and productId at 6 to 10. Swapping two strings
            // compiles but sends each value under the wrong name.
            this.Invoke("reportHandsetVirus", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        version,
                        filename,
                        firmware,
                        detectedDateTime,
                        productId});
        }
        
        /// <summary>
        /// The non-blocking form with the same eleven arguments followed by callback and state.
        /// </summary>
        public System.IAsyncResult BeginreportHandsetVirus(string imei, string imsi, string did, string esn, string msisd, string registrationId, string version, string filename, string firmware, string detectedDateTime, string productId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("reportHandsetVirus", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        version,
                        filename,
                        firmware,
                        detectedDateTime,
                        productId}, callback, asyncState);
        }
        
        /// <summary>
        /// Ends the report started by BeginreportHandsetVirus. There is no result, only an
        /// exception if sending failed.
        /// </summary>
        public void EndreportHandsetVirus(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }

        /// <summary>
        /// A batch report that sends a virus array instead of the identifier strings. virus is in
        /// the SoapInclude list so its elements can be encoded. The call is one-way, so nothing is
        /// returned.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:reportHandsetViruses", RequestNamespace="urn:profilemanagementservice", OneWay=true)]
        public void reportHandsetViruses(virus[] body) {
            // The array is wrapped as the single element of a new object array. Because virus[]
            // converts implicitly to object[], passing it unwrapped would make each virus a
            // separate argument. For example, a three-virus array would become three arguments
            // instead of one argument of length 3.
            this.Invoke("reportHandsetViruses", new object[] {
                        body});
        }
        
        /// <summary>
        /// Wraps the array the same way for the same reason, then starts the request without
        /// blocking.
        /// </summary>
        public System.IAsyncResult BeginreportHandsetViruses(virus[] body, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("reportHandsetViruses", new object[] {
                        body}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginreportHandsetViruses; a send failure surfaces here as an exception.
        /// </summary>
        public void EndreportHandsetViruses(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }

        /// <summary>
        /// A one-way report whose type, description, message and file strings follow the six
        /// identifiers. No reply comes back.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:reportHandsetAlert", RequestNamespace="urn:profilemanagementservice", OneWay=true)]
        public void reportHandsetAlert(string imei, string imsi, string did, string esn, string msisd, string registrationId, string type, string description, string message, string file) {
            // Ten arguments: identifiers at 0 to 5, then type, description, message and file at 6
            // to 9.
            this.Invoke("reportHandsetAlert", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        type,
                        description,
                        message,
                        file});
        }
        
        /// <summary>
        /// The non-blocking form with the same ten arguments in the same order.
        /// </summary>
        public System.IAsyncResult BeginreportHandsetAlert(string imei, string imsi, string did, string esn, string msisd, string registrationId, string type, string description, string message, string file, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("reportHandsetAlert", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        type,
                        description,
                        message,
                        file}, callback, asyncState);
        }
        
        /// <summary>
        /// Ends the request from BeginreportHandsetAlert; there is no value to return.
        /// </summary>
        public void EndreportHandsetAlert(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }

        /// <summary>
        /// A one-way report in which latitude and longitude travel as strings, so the caller's
        /// formatting decides the text. For example, 12.5 formatted under a culture that uses a
        /// decimal comma is sent as "12,5", because nothing here normalizes it.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:reportHandsetGPSLocation", RequestNamespace="urn:profilemanagementservice", OneWay=true)]
        public void reportHandsetGPSLocation(string imei, string imsi, string did, string esn, string msisd, string registrationId, string type, string latitude, string longitude) {
            // Nine arguments: the identifiers, then type at 6, latitude at 7 and longitude at 8.
            this.Invoke("reportHandsetGPSLocation", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        type,
                        latitude,
                        longitude});
        }
        
        /// <summary>
        /// The non-blocking form of the location report, with the same argument order.
        /// </summary>
        public System.IAsyncResult BeginreportHandsetGPSLocation(string imei, string imsi, string did, string esn, string msisd, string registrationId, string type, string latitude, string longitude, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("reportHandsetGPSLocation", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        type,
                        latitude,
                        longitude}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes the location report; like the other one-way calls it returns nothing.
        /// </summary>
        public void EndreportHandsetGPSLocation(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }

        /// <summary>
        /// A one-way report pairing an appName with a status string after the six identifiers.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:reportHandsetRevokedApp", RequestNamespace="urn:profilemanagementservice", OneWay=true)]
        public void reportHandsetRevokedApp(string imei, string imsi, string did, string esn, string msisd, string registrationId, string appName, string status) {
            // Eight arguments: appName at index 6 and status at 7.
            this.Invoke("reportHandsetRevokedApp", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        appName,
                        status});
        }
        
        /// <summary>
        /// The non-blocking form of the revoked-app report.
        /// </summary>
        public System.IAsyncResult BeginreportHandsetRevokedApp(string imei, string imsi, string did, string esn, string msisd, string registrationId, string appName, string status, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("reportHandsetRevokedApp", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        appName,
                        status}, callback, asyncState);
        }
        
        /// <summary>
        /// Ends the request from BeginreportHandsetRevokedApp, rethrowing any send failure.
        /// </summary>
        public void EndreportHandsetRevokedApp(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }

        /// <summary>
        /// Returns a virusSignature array, which is registered through SoapInclude so the encoded
        /// elements can be read back.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:getVirusSignatures", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public virusSignature[] getVirusSignatures(string imei, string imsi, string did, string esn, string msisd, string registrationId) {
            // The standard six-identifier layout, identical to the rule queries above.
            object[] results = this.Invoke("getVirusSignatures", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId});
            // A nil reply yields null, which callers have to tell apart from an empty signature
            // list.
            return ((virusSignature[])(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form; the signatures are read through EndgetVirusSignatures.
        /// </summary>
        public System.IAsyncResult BegingetVirusSignatures(string imei, string imsi, string did, string esn, string msisd, string registrationId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getVirusSignatures", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId}, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until the BegingetVirusSignatures reply arrives, then casts it as the blocking
        /// form does.
        /// </summary>
        public virusSignature[] EndgetVirusSignatures(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((virusSignature[])(results[0]));
        }

        /// <summary>
        /// Takes a code and the device identifiers but no registrationId. It returns a
        /// deviceProfile and also sends the trial, username and password strings.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:registerHandset", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public deviceProfile registerHandset(string code, string imei, string imsi, string did, string esn, string msisd, string trial, string username, string password) {
            // Nine arguments with code first: code at 0, imei to msisd at 1 to 5, then trial,
            // username and password at 6 to 8.
            object[] results = this.Invoke("registerHandset", new object[] {
                        code,
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        trial,
                        username,
                        password});
            // The same deviceProfile cast used by getHandsetProfile, so both operations hand
            // callers the same type.
            return ((deviceProfile)(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form; its arguments match registerHandset position for position, ahead
        /// of callback and state.
        /// </summary>
        public System.IAsyncResult BeginregisterHandset(string code, string imei, string imsi, string did, string esn, string msisd, string trial, string username, string password, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("registerHandset", new object[] {
                        code,
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        trial,
                        username,
                        password}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginregisterHandset and returns the deviceProfile, or throws if the call
        /// failed.
        /// </summary>
        public deviceProfile EndregisterHandset(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((deviceProfile)(results[0]));
        }

        /// <summary>
        /// Takes the registerHandset arguments plus a leading pin and a trailing comments string,
        /// and also returns a deviceProfile.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:registerHandsetPin", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public deviceProfile registerHandsetPin(string pin, string code, string imei, string imsi, string did, string esn, string msisd, string trial, string username, string password, string comments) {
            // Eleven arguments: pin at 0, code at 1, identifiers at 2 to 6, trial at 7, username
            // at 8, password at 9 and comments at 10.
            object[] results = this.Invoke("registerHandsetPin", new object[] {
                        pin,
                        code,
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        trial,
                        username,
                        password,
                        comments});
            // Null when the reply element is nil, as in the other profile calls.
            return ((deviceProfile)(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form with the same eleven-argument order.
        /// </summary>
        public System.IAsyncResult BeginregisterHandsetPin(string pin, string code, string imei, string imsi, string did, string esn, string msisd, string trial, string username, string password, string comments, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("registerHandsetPin", new object[] {
                        pin,
                        code,
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        trial,
                        username,
                        password,
                        comments}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginregisterHandsetPin and casts the reply to deviceProfile.
        /// </summary>
        public deviceProfile EndregisterHandsetPin(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((deviceProfile)(results[0]));
        }

        /// <summary>
        /// Takes exactly the registerHandsetPin parameters but is a separate operation whose reply
        /// is a registerHandsetPin2Result instead of a deviceProfile.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:registerHandsetPin2", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public registerHandsetPin2Result registerHandsetPin2(string pin, string code, string imei, string imsi, string did, string esn, string msisd, string trial, string username, string password, string comments) {
            // The same eleven positions as registerHandsetPin; only the operation name and the
            // cast below differ.
            object[] results = this.Invoke("registerHandsetPin2", new object[] {
                        pin,
                        code,
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        trial,
                        username,
                        password,
                        comments});
            // The cast targets registerHandsetPin2Result, so a reply shaped as deviceProfile would
            // throw here rather than convert.
            return ((registerHandsetPin2Result)(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form of registerHandsetPin2.
        /// </summary>
        public System.IAsyncResult BeginregisterHandsetPin2(string pin, string code, string imei, string imsi, string did, string esn, string msisd, string trial, string username, string password, string comments, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("registerHandsetPin2", new object[] {
                        pin,
                        code,
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        trial,
                        username,
                        password,
                        comments}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginregisterHandsetPin2 and returns the registerHandsetPin2Result.
        /// </summary>
        public registerHandsetPin2Result EndregisterHandsetPin2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((registerHandsetPin2Result)(results[0]));
        }

        /// <summary>
        /// Takes the registerHandsetPin arguments with registrationId added, giving twelve strings,
        /// and returns a deviceProfile.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:updateLicensePin", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public deviceProfile updateLicensePin(string pin, string code, string imei, string imsi, string did, string esn, string msisd, string registrationId, string trial, string username, string password, string comments) {
            // registrationId sits at index 7, which pushes everything after it one place along
            // compared with registerHandsetPin. For example, trial is at 8 here but at 7 there,
            // and comments is at 11 instead of 10.
            object[] results = this.Invoke("updateLicensePin", new object[] {
                        pin,
                        code,
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        trial,
                        username,
                        password,
                        comments});
            // The same deviceProfile cast as the registration calls.
            return ((deviceProfile)(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form with the same twelve positions.
        /// </summary>
        public System.IAsyncResult BeginupdateLicensePin(string pin, string code, string imei, string imsi, string did, string esn, string msisd, string registrationId, string trial, string username, string password, string comments, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("updateLicensePin", new object[] {
                        pin,
                        code,
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        trial,
                        username,
                        password,
                        comments}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginupdateLicensePin and returns the deviceProfile.
        /// </summary>
        public deviceProfile EndupdateLicensePin(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((deviceProfile)(results[0]));
        }

        /// <summary>
        /// Adds build and appVersion strings after the six identifiers and returns a productUpdate.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:getProductUpdate", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public productUpdate getProductUpdate(string imei, string imsi, string did, string esn, string msisd, string registrationId, string build, string appVersion) {
            // Eight arguments: build at 6 and appVersion at 7.
            object[] results = this.Invoke("getProductUpdate", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        build,
                        appVersion});
            // Null when the reply carries a nil body, otherwise the productUpdate.
            return ((productUpdate)(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form of getProductUpdate.
        /// </summary>
        public System.IAsyncResult BegingetProductUpdate(string imei, string imsi, string did, string esn, string msisd, string registrationId, string build, string appVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getProductUpdate", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        build,
                        appVersion}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BegingetProductUpdate and casts its reply.
        /// </summary>
        public productUpdate EndgetProductUpdate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((productUpdate)(results[0]));
        }

        /// <summary>
        /// The six-identifier query whose reply is a systemSettings object.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:getSystemSettings", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public systemSettings getSystemSettings(string imei, string imsi, string did, string esn, string msisd, string registrationId) {
            // The same argument layout as the other six-identifier queries.
            object[] results = this.Invoke("getSystemSettings", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId});
            // A direct cast to systemSettings; a mismatched type throws.
            return ((systemSettings)(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form of getSystemSettings.
        /// </summary>
        public System.IAsyncResult BegingetSystemSettings(string imei, string imsi, string did, string esn, string msisd, string registrationId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getSystemSettings", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BegingetSystemSettings and returns the systemSettings object.
        /// </summary>
        public systemSettings EndgetSystemSettings(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((systemSettings)(results[0]));
        }

        /// <summary>
        /// The same six-identifier query shape as getSystemSettings, but under a different
        /// operation name and returning allSettings.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:getAllSettings", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public allSettings getAllSettings(string imei, string imsi, string did, string esn, string msisd, string registrationId) {
            // Sends the six identifiers at indices 0 to 5.
            object[] results = this.Invoke("getAllSettings", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId});
            // A direct cast to allSettings, with a nil reply giving null.
            return ((allSettings)(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form of getAllSettings.
        /// </summary>
        public System.IAsyncResult BegingetAllSettings(string imei, string imsi, string did, string esn, string msisd, string registrationId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getAllSettings", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BegingetAllSettings and casts the reply.
        /// </summary>
        public allSettings EndgetAllSettings(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((allSettings)(results[0]));
        }

        /// <summary>
        /// The byte array is marked base64Binary, so it travels as base64 text that grows by a
        /// third: 300 bytes become 400 characters. size is sent exactly as given; nothing here
        /// derives it from contents.Length, so the caller keeps the two in step. The reply is a
        /// single string.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:postMonitorLog", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public string postMonitorLog(string imei, string imsi, string did, string esn, string msisd, string registrationId, string name, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] contents, int size, string dtdVersion) {
            // Ten arguments: name at 6, contents at 7, size at 8 boxed as an int, and dtdVersion
            // at 9.
            object[] results = this.Invoke("postMonitorLog", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        name,
                        contents,
                        size,
                        dtdVersion});
            // Returns the reply string, or null when the body element is nil.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// This parameter carries no base64Binary attribute, yet BeginInvoke finds the
        /// postMonitorLog metadata by name, so the encoding set on the blocking method also applies
        /// here.
        /// </summary>
        public System.IAsyncResult BeginpostMonitorLog(string imei, string imsi, string did, string esn, string msisd, string registrationId, string name, byte[] contents, int size, string dtdVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("postMonitorLog", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        name,
                        contents,
                        size,
                        dtdVersion}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginpostMonitorLog and returns the reply string.
        /// </summary>
        public string EndpostMonitorLog(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <summary>
        /// The same upload shape as postMonitorLog: name, base64 contents, a caller-supplied size
        /// and dtdVersion after the identifiers.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:postContactList", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public string postContactList(string imei, string imsi, string did, string esn, string msisd, string registrationId, string name, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] contents, int size, string dtdVersion) {
            // The argument positions match postMonitorLog exactly; only the operation name
            // differs.
            object[] results = this.Invoke("postContactList", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        name,
                        contents,
                        size,
                        dtdVersion});
            // Returns the service's string reply.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form, which relies on the blocking method's metadata for the base64
        /// encoding.
        /// </summary>
        public System.IAsyncResult BeginpostContactList(string imei, string imsi, string did, string esn, string msisd, string registrationId, string name, byte[] contents, int size, string dtdVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("postContactList", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        name,
                        contents,
                        size,
                        dtdVersion}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginpostContactList and returns the reply string.
        /// </summary>
        public string EndpostContactList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <summary>
        /// A third upload with the postMonitorLog signature, sent under its own operation name.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:postAppList", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public string postAppList(string imei, string imsi, string did, string esn, string msisd, string registrationId, string name, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] contents, int size, string dtdVersion) {
            // Ten arguments in the same order as the other two uploads.
            object[] results = this.Invoke("postAppList", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        name,
                        contents,
                        size,
                        dtdVersion});
            // Returns the string reply unchanged.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form of postAppList.
        /// </summary>
        public System.IAsyncResult BeginpostAppList(string imei, string imsi, string did, string esn, string msisd, string registrationId, string name, byte[] contents, int size, string dtdVersion, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("postAppList", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        name,
                        contents,
                        size,
                        dtdVersion}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginpostAppList and returns its reply string.
        /// </summary>
        public string EndpostAppList(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <summary>
        /// Sends one base64-encoded byte array after the identifiers, with no name or size
        /// argument, and returns a string.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:sendBackupFile", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public string sendBackupFile(string imei, string imsi, string did, string esn, string msisd, string registrationId, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] contents) {
            // Seven arguments, with the byte array at index 6.
            object[] results = this.Invoke("sendBackupFile", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        contents});
            // The reply string is returned as is.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form; the base64 encoding again comes from the sendBackupFile metadata.
        /// </summary>
        public System.IAsyncResult BeginsendBackupFile(string imei, string imsi, string did, string esn, string msisd, string registrationId, byte[] contents, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("sendBackupFile", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        contents}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginsendBackupFile and returns the reply string.
        /// </summary>
        public string EndsendBackupFile(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <summary>
        /// Sends a token after the identifiers. The reply is typed as a string rather than a byte
        /// array, so any decoding of it is left to the caller.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:getRestoreFile", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public string getRestoreFile(string imei, string imsi, string did, string esn, string msisd, string registrationId, string token) {
            // Seven arguments, with the token at index 6.
            object[] results = this.Invoke("getRestoreFile", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        token});
            // Returns the reply string, or null when it is nil.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form of getRestoreFile.
        /// </summary>
        public System.IAsyncResult BegingetRestoreFile(string imei, string imsi, string did, string esn, string msisd, string registrationId, string token, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getRestoreFile", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        token}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BegingetRestoreFile and returns the string.
        /// </summary>
        public string EndgetRestoreFile(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <summary>
        /// A six-identifier call whose reply is a single string.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:wantToRestore", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public string wantToRestore(string imei, string imsi, string did, string esn, string msisd, string registrationId) {
            // Sends only the identifiers.
            object[] results = this.Invoke("wantToRestore", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId});
            // Returns the reply string directly.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form of wantToRestore.
        /// </summary>
        public System.IAsyncResult BeginwantToRestore(string imei, string imsi, string did, string esn, string msisd, string registrationId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("wantToRestore", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginwantToRestore and returns its string.
        /// </summary>
        public string EndwantToRestore(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <summary>
        /// Sends a string array after the identifiers. The array is one element of the argument
        /// list, unlike the wrapped array in reportHandsetViruses, so it is encoded as a single
        /// array parameter.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:postImageLog", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public string postImageLog(string imei, string imsi, string did, string esn, string msisd, string registrationId, string[] contents) {
            // Seven arguments, with the string array at index 6.
            object[] results = this.Invoke("postImageLog", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        contents});
            // Returns the reply string.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form of postImageLog.
        /// </summary>
        public System.IAsyncResult BeginpostImageLog(string imei, string imsi, string did, string esn, string msisd, string registrationId, string[] contents, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("postImageLog", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        contents}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginpostImageLog and returns the string.
        /// </summary>
        public string EndpostImageLog(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <summary>
        /// Has the same signature as postImageLog and differs only in the operation name sent to
        /// the service.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:postImageLogChunks", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public string postImageLogChunks(string imei, string imsi, string did, string esn, string msisd, string registrationId, string[] contents) {
            // The argument order is identical to postImageLog, so the two calls can be swapped
            // only by changing this name.
            object[] results = this.Invoke("postImageLogChunks", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        contents});
            // Returns the reply string.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form of postImageLogChunks.
        /// </summary>
        public System.IAsyncResult BeginpostImageLogChunks(string imei, string imsi, string did, string esn, string msisd, string registrationId, string[] contents, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("postImageLogChunks", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        contents}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginpostImageLogChunks and returns the string.
        /// </summary>
        public string EndpostImageLogChunks(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <summary>
        /// A one-way call that sends only the six identifiers and reads no reply.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:postSIMID", RequestNamespace="urn:profilemanagementservice", OneWay=true)]
        public void postSIMID(string imei, string imsi, string did, string esn, string msisd, string registrationId) {
            // The six identifiers at indices 0 to 5, with nothing else.
            this.Invoke("postSIMID", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId});
        }
        
        /// <summary>
        /// The non-blocking form of postSIMID.
        /// </summary>
        public System.IAsyncResult BeginpostSIMID(string imei, string imsi, string did, string esn, string msisd, string registrationId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("postSIMID", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginpostSIMID; one-way, so there is nothing to return.
        /// </summary>
        public void EndpostSIMID(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }

        /// <summary>
        /// The postSIMID arguments plus a username and password, also one-way.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:updateSIMID", RequestNamespace="urn:profilemanagementservice", OneWay=true)]
        public void updateSIMID(string imei, string imsi, string did, string esn, string msisd, string registrationId, string username, string password) {
            // Eight arguments: username at 6 and password at 7.
            this.Invoke("updateSIMID", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        username,
                        password});
        }
        
        /// <summary>
        /// The non-blocking form with the same eight arguments.
        /// </summary>
        public System.IAsyncResult BeginupdateSIMID(string imei, string imsi, string did, string esn, string msisd, string registrationId, string username, string password, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("updateSIMID", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        username,
                        password}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginupdateSIMID, rethrowing any send failure.
        /// </summary>
        public void EndupdateSIMID(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }

        /// <summary>
        /// Sends a clientKey and an algorithm name as strings after the identifiers and returns the
        /// service's string reply. Any key encoding is the caller's responsibility.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:registerClientKey", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public string registerClientKey(string imei, string imsi, string did, string esn, string msisd, string registrationId, string clientKey, string algorithm) {
            // Eight arguments: clientKey at 6 and algorithm at 7.
            object[] results = this.Invoke("registerClientKey", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        clientKey,
                        algorithm});
            // Returns the reply string.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form of registerClientKey.
        /// </summary>
        public System.IAsyncResult BeginregisterClientKey(string imei, string imsi, string did, string esn, string msisd, string registrationId, string clientKey, string algorithm, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("registerClientKey", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        clientKey,
                        algorithm}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginregisterClientKey and returns its string.
        /// </summary>
        public string EndregisterClientKey(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }

        /// <summary>
        /// Reports the outcome of a named command: status is a bool that the encoder writes as xsd
        /// boolean text, and reason is a free string. The reply is a string.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:ackCommand", RequestNamespace="urn:profilemanagementservice", ResponseNamespace="urn:profilemanagementservice")]
        [return: System.Xml.Serialization.SoapElementAttribute("body")]
        public string ackCommand(string imei, string imsi, string did, string esn, string msisd, string registrationId, string command, bool status, string reason) {
            // Nine arguments: command at 6, status at 7 boxed as a bool, and reason at 8.
            object[] results = this.Invoke("ackCommand", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        command,
                        status,
                        reason});
            // Returns the reply string, or null when it is nil.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The non-blocking form, with the same nine positions before callback and state.
        /// </summary>
        public System.IAsyncResult BeginackCommand(string imei, string imsi, string did, string esn, string msisd, string registrationId, string command, bool status, string reason, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ackCommand", new object[] {
                        imei,
                        imsi,
                        did,
                        esn,
                        msisd,
                        registrationId,
                        command,
                        status,
                        reason}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes BeginackCommand and returns the reply string, or throws if the exchange
        /// failed.
        /// </summary>
        public string EndackCommand(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }

}
