/*
 * Serializable wrapper holding a list of bike-part requests.
 */
using System;
using System.Collections.Generic;

namespace Selrolor.FenvaLin
{
  [Serializable]
  public class ClanMembersBikePartRequests
  {
    public List<BikePartRequest> requests;
  }
}
