using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>The shop's articles, an app update of the edition.</summary>
[XmlDynamicType]
[XmlType("InAppBilling")]
public class XmlInAppBilling : XmlSection
{
    [XmlArray]
    [XmlArrayItem("Article")]
    public List<XmlInAppArticle> Articles = new List<XmlInAppArticle>();
}

public class XmlInAppArticle
{
    [XmlAttribute]
    public string Id;

    public XmlInAppSaleDefinition SaleDefinition = new XmlInAppSaleDefinition();
}

public class XmlInAppSaleDefinition
{
    [XmlArray]
    [XmlArrayItem("Sale")]
    public List<XmlInAppSale> Sales = new List<XmlInAppSale>();
}

/// <summary>
/// A sale of an article: from Start (UTC) for DurationInHours (0: forever) at Discount percent.
/// Its end notification comes EndNotificationHours before the end.
/// </summary>
public class XmlInAppSale
{
    [XmlAttribute]
    public DateTime Start;

    [XmlAttribute]
    public double DurationInHours;

    [XmlAttribute]
    public int Discount;

    [XmlAttribute]
    public double EndNotificationHours = 1;

    private DateTime StartUtc
    {
        get { return DateTime.SpecifyKind(Start, DateTimeKind.Utc); }
    }

    private DateTime EndUtc
    {
        get { return StartUtc.AddHours(DurationInHours); }
    }

    public DateTime StartDateLocal
    {
        get { return StartUtc.ToLocalTime(); }
    }

    public DateTime EndNotificationDateLocal
    {
        get { return EndUtc.AddHours(-EndNotificationHours).ToLocalTime(); }
    }

    public bool IsForever()
    {
        return DurationInHours <= 0;
    }

    public bool StartsInFuture(DateTime nowUtc)
    {
        return StartUtc > nowUtc;
    }

    public bool IsRunning(DateTime nowUtc)
    {
        return !StartsInFuture(nowUtc) && !HasEnded(nowUtc);
    }

    public bool HasEnded(DateTime nowUtc)
    {
        return !IsForever() && EndUtc <= nowUtc;
    }

    public bool HasEndNotificationExpired(DateTime nowUtc)
    {
        return EndUtc.AddHours(-EndNotificationHours) <= nowUtc;
    }
}
