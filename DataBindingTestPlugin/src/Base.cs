using Softimage.XSIOM;

/// <summary>
/// Base of every plug-in class: the running application, its object factory and its log.
/// </summary>
public class Base
{
	public XSIApplication GetXSI()
	{
		return Host.Application;
	}

	public XSIFactory GetFactory()
	{
		return Host.Factory;
	}

	public void Log(string inMessage)
	{
		GetXSI().LogMessage(inMessage, siSeverity.siInfo);
	}

	public void Error(string inMessage)
	{
		GetXSI().LogMessage(inMessage, siSeverity.siError);
	}
}
