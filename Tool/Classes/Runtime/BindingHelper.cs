/*
 * Wraps a WCF Binding and changes its security, encoding, proxy, cookie and size settings in
 * place, depending on whether it is a BasicHttpBinding, WSHttpBinding or CustomBinding. The
 * constructor stores the binding in at most one of three typed fields. Each public method then
 * checks those fields in turn, so an unrecognised binding type is left unchanged. Several setup
 * methods overwrite the security mode, so when more than one is called, the last mode set wins.
 * SetMaxMessageSize takes its limit from a registry value under HKEY_LOCAL_MACHINE and falls back
 * to a 1 MB default when that value is missing or smaller.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Microsoft.Win32;
namespace Tool.Classes.Runtime
{
    public class BindingHelper
    {
        /// <summary>
        /// At most one of these three fields is non-null. It holds the caller's binding object cast
        /// to its concrete type, so every change made through this helper shows up on the caller's
        /// binding.
        /// </summary>
        private BasicHttpBinding _thisHttpBinding;
        private WSHttpBinding _thisWsHttpBinding;
        private CustomBinding _thisCustomBinding;

        /// <summary>
        /// The field is chosen by runtime type, and subclasses of the three types match through the
        /// is checks. The early returns stop a binding from also matching a later check. A null
        /// binding or any other Binding subclass leaves all three fields null.
        /// </summary>
        public BindingHelper(Binding thisBinding)
        {
            if (thisBinding is BasicHttpBinding)
            {
                _thisHttpBinding = thisBinding as BasicHttpBinding;
                return;
            }
            if (thisBinding is WSHttpBinding)
            {
                _thisWsHttpBinding = thisBinding as WSHttpBinding;
                return;
            }
            if (thisBinding is CustomBinding)
            {
                _thisCustomBinding = (CustomBinding) thisBinding;
            }
        }

        /// <summary>
        /// Reports the transport credential type only when the current mode actually uses transport
        /// security. In None or Message mode, and for custom or unrecognised bindings, it returns
        /// None. Example: a BasicHttpBinding in TransportCredentialOnly mode with Windows
        /// credentials returns Windows, while the same binding in Message mode returns None.
        /// </summary>
        public HttpClientCredentialType AuthenticationType
        {
            get
            {
                if (_thisHttpBinding != null)
                {
                    BasicHttpSecurity security = _thisHttpBinding.Security;
                    switch (security.Mode)
                    {
                        case BasicHttpSecurityMode.Transport:
                        case BasicHttpSecurityMode.TransportWithMessageCredential:
                        case BasicHttpSecurityMode.TransportCredentialOnly:
                            return security.Transport.ClientCredentialType;
                    }
                }
                else if (_thisWsHttpBinding != null)
                {
                    WSHttpSecurity security2 = _thisWsHttpBinding.Security;
                    SecurityMode mode = security2.Mode;
                    if (mode == SecurityMode.Transport || mode == SecurityMode.TransportWithMessageCredential)
                    {
                        return security2.Transport.ClientCredentialType;
                    }
                }
                return HttpClientCredentialType.None;
            }
            set
            {
                // Enum values are compared by their declared order, so every value declared after
                // Digest, such as Windows and Certificate, throws before the binding is touched.
                // None, Basic and Digest pass.
                if (value > HttpClientCredentialType.Digest)
                {
                    throw new InvalidOperationException("unsupported credential type: " + value);
                }
                // The mode is raised first so that the credential type takes effect. None becomes
                // TransportCredentialOnly and Message becomes TransportWithMessageCredential;
                // modes that already include transport security are kept.
                if (_thisHttpBinding != null)
                {
                    switch (_thisHttpBinding.Security.Mode)
                    {
                        case BasicHttpSecurityMode.None:
                            _thisHttpBinding.Security.Mode = BasicHttpSecurityMode.TransportCredentialOnly;
                            break;
                        case BasicHttpSecurityMode.Message:
                            _thisHttpBinding.Security.Mode = BasicHttpSecurityMode.TransportWithMessageCredential;
                            break;
                    }
                    _thisHttpBinding.Security.Transport.ClientCredentialType = value;
                }
                if (_thisWsHttpBinding != null)
                {
                    // WSHttpBinding's SecurityMode has no credential-only value. So None is raised
                    // to full Transport, and Message is raised to TransportWithMessageCredential.
                    switch (_thisWsHttpBinding.Security.Mode)
                    {
                        case SecurityMode.None:
                            _thisWsHttpBinding.Security.Mode = SecurityMode.Transport;
                            break;
                        case SecurityMode.Message:
                            _thisWsHttpBinding.Security.Mode = SecurityMode.TransportWithMessageCredential;
                            break;
                    }
                    _thisWsHttpBinding.Security.Transport.ClientCredentialType = value;
                }
            }
        }

        /// <summary>
        /// Switches typed and custom bindings to MTOM encoding; WSHttpBinding is not changed. In a
        /// custom binding each message encoding element is replaced in its list slot by a new MTOM
        /// element that keeps the old envelope version but uses AddressingVersion.None. The old
        /// element's quotas are not carried over, so SetMaxMessageSize has to run after this method
        /// for the limits to reach the new element.
        /// </summary>
        public void SetMtomMessageEncoding()
        {
            if (_thisHttpBinding != null)
            {
                _thisHttpBinding.MessageEncoding = WSMessageEncoding.Mtom;
            }
            if (_thisCustomBinding != null)
            {
                // An index loop is used because elements are replaced by position, and assigning
                // into the collection inside a foreach would invalidate the enumerator.
                for (int j = 0; j < _thisCustomBinding.Elements.Count; j++)
                {
                    if (_thisCustomBinding.Elements[j] is MessageEncodingBindingElement)
                    {
                        var elem = (MessageEncodingBindingElement) _thisCustomBinding.Elements[j];
                        // Example: a text encoder on Soap12WSAddressing10 becomes an MTOM encoder
                        // on Soap12 with no addressing headers.
                        var mtom = new MtomMessageEncodingBindingElement {MessageVersion = MessageVersion.CreateVersion(elem.MessageVersion.Envelope, AddressingVersion.None)};
                        _thisCustomBinding.Elements[j] = mtom;
                    }
                }
            }
        }

        /// <summary>
        /// Sets up certificate client authentication over HTTPS. Typed bindings are forced into
        /// Transport mode, which replaces any Message or credential-only mode set earlier. In a
        /// custom binding, only existing HttpsTransportBindingElement entries get
        /// RequireClientCertificate; a custom binding with an HTTP transport or no transport is
        /// left as it is.
        /// </summary>
        public void SetupCertificateTransportSecurity()
        {
            if (_thisHttpBinding != null)
            {
                _thisHttpBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                _thisHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                return;
            }
            if (_thisWsHttpBinding != null)
            {
                _thisWsHttpBinding.Security.Mode = SecurityMode.Transport;
                _thisWsHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                return;
            }
            if (_thisCustomBinding != null)
            {
                foreach (BindingElement element in _thisCustomBinding.Elements)
                {
                    if (element is HttpsTransportBindingElement)
                    {
                        var elem = (HttpsTransportBindingElement) element;
                        elem.RequireClientCertificate = true;
                    }
                }
            }
        }

        /// <summary>
        /// BasicHttpBinding uses TransportCredentialOnly, which sends Windows credentials without
        /// needing https. WSHttpBinding changes its mode only when its own Scheme is https;
        /// otherwise only the credential type is set, and the existing mode decides whether it is
        /// used. Custom bindings are not changed.
        /// </summary>
        public void SetupWindowsAuthentication()
        {
            if (_thisHttpBinding != null)
            {
                _thisHttpBinding.Security.Mode = BasicHttpSecurityMode.TransportCredentialOnly;
                _thisHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
                return;
            }
            if (_thisWsHttpBinding != null)
            {
                if (_thisWsHttpBinding.Scheme == "https")
                {
                    _thisWsHttpBinding.Security.Mode = SecurityMode.Transport;
                }
                _thisWsHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
            }
        }

        /// <summary>
        /// Routes both typed bindings through the system default proxy, including calls to local
        /// addresses. Custom bindings are untouched.
        /// </summary>
        public void SetupDefaultBindingSettings()
        {
            if (_thisHttpBinding != null)
            {
                _thisHttpBinding.UseDefaultWebProxy = true;
                _thisHttpBinding.BypassProxyOnLocal = false;
                return;
            }
            if (_thisWsHttpBinding != null)
            {
                _thisWsHttpBinding.UseDefaultWebProxy = true;
                _thisWsHttpBinding.BypassProxyOnLocal = false;
            }
        }

        /// <summary>
        /// Only raises the mode to Transport, and only for https addresses, so an http address
        /// leaves the current mode and never turns security off. Uri.Scheme returns lowercase text,
        /// so the comparison with the lowercase constant matches any https URI.
        /// </summary>
        public void MatchSecurityModeForEndpointAddress(EndpointAddress endpointAddress)
        {
            if (endpointAddress.Uri.Scheme == UriScheme.HTTPS)
            {
                if (_thisHttpBinding != null)
                {
                    _thisHttpBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                }
                if (_thisWsHttpBinding != null)
                {
                    _thisWsHttpBinding.Security.Mode = SecurityMode.Transport;
                }
            }
        }

        /// <summary>
        /// Every size limit and reader quota is given the same value, including MaxDepth.
        /// BasicHttpBinding also needs MaxBufferSize to match MaxReceivedMessageSize when buffered
        /// transfer is used. A custom binding without a transport gets one for the endpoint's
        /// scheme.
        /// </summary>
        public void SetMaxMessageSize(EndpointAddress endpointAddress)
        {
            // The limit is read once so every setting below gets the same value, because each
            // MaxMessageSize access queries the registry again.
            int currentMaxMessageSize = MaxMessageSize;
            if (_thisHttpBinding != null)
            {
                _thisHttpBinding.MaxReceivedMessageSize = currentMaxMessageSize;
                _thisHttpBinding.MaxBufferSize = currentMaxMessageSize;
                _thisHttpBinding.MaxBufferPoolSize = currentMaxMessageSize;
                _thisHttpBinding.ReaderQuotas.MaxArrayLength = currentMaxMessageSize;
                _thisHttpBinding.ReaderQuotas.MaxBytesPerRead = currentMaxMessageSize;
                _thisHttpBinding.ReaderQuotas.MaxDepth = currentMaxMessageSize;
                _thisHttpBinding.ReaderQuotas.MaxNameTableCharCount = currentMaxMessageSize;
                _thisHttpBinding.ReaderQuotas.MaxStringContentLength = currentMaxMessageSize;
                return;
            }
            if (_thisWsHttpBinding != null)
            {
                // WSHttpBinding has no MaxBufferSize, so only the received size, buffer pool and
                // reader quotas are set.
                _thisWsHttpBinding.MaxReceivedMessageSize = currentMaxMessageSize;
                _thisWsHttpBinding.MaxBufferPoolSize = currentMaxMessageSize;
                _thisWsHttpBinding.ReaderQuotas.MaxArrayLength = currentMaxMessageSize;
                _thisWsHttpBinding.ReaderQuotas.MaxBytesPerRead = currentMaxMessageSize;
                _thisWsHttpBinding.ReaderQuotas.MaxDepth = currentMaxMessageSize;
                _thisWsHttpBinding.ReaderQuotas.MaxNameTableCharCount = currentMaxMessageSize;
                _thisWsHttpBinding.ReaderQuotas.MaxStringContentLength = currentMaxMessageSize;
            }
            else if (_thisCustomBinding != null)
            {
                // Becomes true when a transport or an MTOM encoder is found. Only when neither is
                // present is a transport added below, so a custom binding whose only size-bearing
                // element is MTOM gets no added transport.
                bool flag = false;
                foreach (BindingElement element in _thisCustomBinding.Elements)
                {
                    if (element is TransportBindingElement)
                    {
                        flag = true;
                        var element2 = element as TransportBindingElement;
                        element2.MaxReceivedMessageSize = currentMaxMessageSize;
                        element2.MaxBufferPoolSize = currentMaxMessageSize;
                        // HttpsTransportBindingElement derives from HttpTransportBindingElement,
                        // so both get MaxBufferSize; other transports keep their own buffer size.
                        if (element2 is HttpTransportBindingElement)
                        {
                            (element2 as HttpTransportBindingElement).MaxBufferSize = currentMaxMessageSize;
                        }
                    }
                    else if (element is MtomMessageEncodingBindingElement)
                    {
                        flag = true;
                        (element as MtomMessageEncodingBindingElement).MaxBufferSize = currentMaxMessageSize;
                        var mtomObj = (element as MtomMessageEncodingBindingElement);
                        mtomObj.ReaderQuotas.MaxArrayLength = currentMaxMessageSize;
                        mtomObj.ReaderQuotas.MaxBytesPerRead = currentMaxMessageSize;
                        mtomObj.ReaderQuotas.MaxDepth = currentMaxMessageSize;
                        mtomObj.ReaderQuotas.MaxNameTableCharCount = currentMaxMessageSize;
                        mtomObj.ReaderQuotas.MaxStringContentLength = currentMaxMessageSize;
                    }
                    else if (element is TextMessageEncodingBindingElement)
                    {
                        (element as TextMessageEncodingBindingElement).MaxReadPoolSize = currentMaxMessageSize;
                        (element as TextMessageEncodingBindingElement).MaxWritePoolSize = currentMaxMessageSize;
                        // Text, binary and web encoders have no MaxBufferSize. Their pool size
                        // properties and reader quotas receive the same value instead.
                        var thisObj = (element as TextMessageEncodingBindingElement);
                        thisObj.ReaderQuotas.MaxArrayLength = currentMaxMessageSize;
                        thisObj.ReaderQuotas.MaxBytesPerRead = currentMaxMessageSize;
                        thisObj.ReaderQuotas.MaxDepth = currentMaxMessageSize;
                        thisObj.ReaderQuotas.MaxNameTableCharCount = currentMaxMessageSize;
                        thisObj.ReaderQuotas.MaxStringContentLength = currentMaxMessageSize;
                    }
                    else if (element is BinaryMessageEncodingBindingElement)
                    {
                        (element as BinaryMessageEncodingBindingElement).MaxReadPoolSize = currentMaxMessageSize;
                        (element as BinaryMessageEncodingBindingElement).MaxSessionSize = currentMaxMessageSize;
                        (element as BinaryMessageEncodingBindingElement).MaxWritePoolSize = currentMaxMessageSize;
                        var thisObj = (element as BinaryMessageEncodingBindingElement);
                        thisObj.ReaderQuotas.MaxArrayLength = currentMaxMessageSize;
                        thisObj.ReaderQuotas.MaxBytesPerRead = currentMaxMessageSize;
                        thisObj.ReaderQuotas.MaxDepth = currentMaxMessageSize;
                        thisObj.ReaderQuotas.MaxNameTableCharCount = currentMaxMessageSize;
                        thisObj.ReaderQuotas.MaxStringContentLength = currentMaxMessageSize;
                    }
                    else if (element is WebMessageEncodingBindingElement)
                    {
                        (element as WebMessageEncodingBindingElement).MaxReadPoolSize = currentMaxMessageSize;
                        (element as WebMessageEncodingBindingElement).MaxWritePoolSize = currentMaxMessageSize;
                        var thisObj = (element as WebMessageEncodingBindingElement);
                        thisObj.ReaderQuotas.MaxArrayLength = currentMaxMessageSize;
                        thisObj.ReaderQuotas.MaxBytesPerRead = currentMaxMessageSize;
                        thisObj.ReaderQuotas.MaxDepth = currentMaxMessageSize;
                        thisObj.ReaderQuotas.MaxNameTableCharCount = currentMaxMessageSize;
                        thisObj.ReaderQuotas.MaxStringContentLength = currentMaxMessageSize;
                    }
                }
                if (!flag)
                {
                    HttpTransportBindingElement element3 = null;
                    // The new transport follows the endpoint's scheme, as the binding has none. It
                    // goes last in the element list, where WCF expects the transport to be.
                    if (endpointAddress.Uri.Scheme == UriScheme.HTTPS)
                    {
                        element3 = new HttpsTransportBindingElement();
                    }
                    else
                    {
                        element3 = new HttpTransportBindingElement();
                    }
                    // Without these, the added transport would keep its default size limits,
                    // whatever the encoder quotas set above.
                    element3.MaxReceivedMessageSize = currentMaxMessageSize;
                    element3.MaxBufferSize = currentMaxMessageSize;
                    element3.MaxBufferPoolSize = currentMaxMessageSize;
                    _thisCustomBinding.Elements.Add(element3);
                }
            }
        }

        /// <summary>
        /// Returns the value only when it is stored as a 32-bit integer, because unboxing any other
        /// type to int throws and the exception is swallowed. A missing key, a missing value, or a
        /// string or 64-bit value gives 0, which MaxMessageSize then replaces with the default.
        /// </summary>
        public int GetMaxMessageSizeFromRegistry()
        {
            // OpenSubKey returns null when the key does not exist, and the using block disposes
            // the key handle when one is opened.
            using (RegistryKey parametersKey = Registry.LocalMachine.OpenSubKey(wstRegistryParametersKey))
            {
                if (parametersKey != null)
                {
                    object maxMsgSizeValue = parametersKey.GetValue(Constants.WST_MAX_MESSAGE_SIZE_PARAM);
                    if (maxMsgSizeValue != null)
                    {
                        try
                        {
                            return (int) maxMsgSizeValue;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Stops the channel from storing and resending cookies on its own. Custom bindings are
        /// unchanged.
        /// </summary>
        public void DisableDefaultCookieHandling()
        {
            if (_thisHttpBinding != null)
            {
                _thisHttpBinding.AllowCookies = false;
                return;
            }
            if (_thisWsHttpBinding != null)
            {
                _thisWsHttpBinding.AllowCookies = false;
            }
        }

        /// <summary>
        /// Takes the larger of the registry value and the default, so the registry can raise the
        /// limit but never lower it. Example: 0 or 500000 gives 1048576, and 4194304 gives 4194304.
        /// </summary>
        private int MaxMessageSize
        {
            get
            {
                int size = GetMaxMessageSizeFromRegistry();
                if (size > Constants.DEFAULT_MAX_MESSAGE_SIZE)
                {
                    return size;
                }
                return Constants.DEFAULT_MAX_MESSAGE_SIZE;
            }
        }

        /// <summary>
        /// Builds the key path under HKEY_LOCAL_MACHINE by formatting a fixed provider identifier
        /// into the Parameters path.
        /// </summary>
        private string wstRegistryParametersKey
        {
            get
            {
                return string.Format(@"SOFTWARE\Allador Software\TaskCentre\Providers\{0}\Parameters",
                                     "{F6836170-E8D0-4839-816A-85837B617352}");
            }
        }

        private class UriScheme
        {
            public const string HTTP = "http";
            public const string HTTPS = "https";
        }

        private struct Constants
        {
            /// <summary>
            /// 0x100000 is 1048576 bytes, which is the lower bound returned by MaxMessageSize.
            /// </summary>
            public const int DEFAULT_MAX_MESSAGE_SIZE = 0x100000;
            public const string WST_PARAMETERS_LOCATION_KEY_ROOT = @"SOFTWARE\Allador Software\TaskCentre\Providers\{0}\Parameters";
            public const string WST_MAX_MESSAGE_SIZE_PARAM = "MaxMessageSize";
        }
    }
}
