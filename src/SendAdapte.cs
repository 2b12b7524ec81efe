/*
 * Routes each instruction to a send strategy chosen by its SendAdapte value. Wrappers are created
 * on first use and then reused, and Dispose disposes every wrapper created.
 */
using System.Collections.Generic;

internal class SendAdapte : ISendWrapper
{
    Dictionary<SendAdapteType, ISendWrapper> sendWrappers = new Dictionary<SendAdapteType, ISendWrapper>();
	
	public bool Send(InstructData instructData)
    {
        if (!sendWrappers.ContainsKey(instructData.SendAdapte))
        {
            Create(instructData.SendAdapte);
        }
		return sendWrappers[instructData.SendAdapte].Send(instructData);
    }

    private void Create(SendAdapteType sendAdapte)
    {
        // Only DILIGENT and LAZY are created; any other value adds nothing, and the dictionary
        // lookup in Send then throws KeyNotFoundException.
        switch (sendAdapte)
        {
            case SendAdapteType.DILIGENT:
                sendWrappers.Add(SendAdapteType.DILIGENT, new DiligentSendWrapper());
                break;
            case SendAdapteType.LAZY:
                sendWrappers.Add(SendAdapteType.LAZY, new LazySendWrapper());
                break;
        }
    }

    public void Dispose()
    {
        foreach (KeyValuePair<SendAdapteType, ISendWrapper> kvp in sendWrappers)
        {
            kvp.Value.Dispose();
        }
    }
}
