/*
 * Starts the Bradbury API sub-agent by delegating entirely to BradburyAPISubAgent.StartSubAgent.
 */
using Torritix.DCF.UA.Bradbury.API.SubAgent;

namespace Torritix.DCF.UA.Bradbury.API.SubAgent.Starter
{
	class Program
	{
		static void Main(string[] args)
		{
            BradburyAPISubAgent.StartSubAgent();
        }
	}
}
