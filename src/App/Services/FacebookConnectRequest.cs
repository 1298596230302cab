/*
 * Network command that links a Facebook account, sending the id as fbid and the name as fbname. It
 * keeps both for reading back through the public getters, and the setters are private, so the
 * values are fixed at construction. It passes a null state to the base, and Execute succeeds when
 * no error is set.
 */
namespace App.Services
{
	using AdLoading;
	using AppCore;
	using App.Ipc;
	public class FacebookConnectRequest : NetworkCommand
	{
	   private string facebookId;
	
	   private string facebookName;
	
	   public FacebookConnectRequest(string id, string name)
	   : base(null, "facebookconnect")
	   {
	      SetFacebookId(id);
	      A("fbid", id);
	      SetFacebookName(name);
	      A("fbname", name);
	   }
	
	   [System.Runtime.CompilerServices.SpecialName()]
	   public string GetFacebookId()
	   {
	      return facebookId;
	   }
	
	   [System.Runtime.CompilerServices.SpecialName()]
	   private void SetFacebookId(string value)
	   {
	      facebookId = value;
	   }
	
	   [System.Runtime.CompilerServices.SpecialName()]
	   public string GetFacebookName()
	   {
	      return facebookName;
	   }
	
	   [System.Runtime.CompilerServices.SpecialName()]
	   private void SetFacebookName(string value)
	   {
	      facebookName = value;
	   }
	
	   public override bool Execute()
	   {
	      return !HasError();
	   }
	}
}
