namespace PSConnector.AlbeVoSecureService {
    #pragma warning disable 1591, 1573
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://psteamwcf/")]
    public enum ComparisonOperator {
        
        /// <remarks/>
        equals,
        
        /// <remarks/>
        greater,
        
        /// <remarks/>
        less,
        
        /// <remarks/>
        startswith,
        
        /// <remarks/>
        contains,
    }

    #pragma warning restore 1591
}
