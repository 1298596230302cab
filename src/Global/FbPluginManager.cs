/// <summary>
/// Answers known Facebook plugin method names with canned response strings and a null return,
/// without reaching a native plugin. Each response begins with the method name, followed by
/// ';'-separated identifiers and names where there are any. Unknown methods fall through to the
/// base ForgeCall.
/// </summary>
public class FbPluginManager : PluginManager
{
	protected override string PluginName
	{
		get
		{
			return "FacebookPlugin";
		}
	}

	protected override string ForgeCall(string method, out string response, params string[] args)
	{
		switch (method)
		{
		case "getUserInfo":
			response = "getUserInfo;100000000000001;Sample User1;sample.user1@mail.example";
			return null;
		case "getFriends":
			response = "getFriends;100000000000001;Sample User1;100000000000002;Sample User2;100000000000003;Sample User3;100000000000101;Test01;100000000000102;Test02;100000000000103;Test03;100000000000104;Test04;100000000000105;Test05;100000000000106;Test06;100000000000107;Test07;100000000000108;Test08;100000000000109;Test09;100000000000110;Test10";
			return null;
		case "getAppFriends":
			response = "getAppFriends;100000000000001;100000000000002;100000000000003";
			return null;
		case "post":
			response = "post";
			return null;
		case "recommendApp":
			response = "recommendApp";
			return null;
		case "inviteFriends":
			response = "inviteFriends";
			return null;
		case "logout":
			response = "logout";
			return null;
		case "login":
			response = "login";
			return null;
		}
		return base.ForgeCall(method, out response);
	}
}
