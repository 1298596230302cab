/*
 * Network command that asks for a group to be created, sending the name Base64-encoded from its
 * UTF-8 bytes under the key groupname. Execute counts an existing group as success: it sets
 * GroupAlreadyExists and resets the error code to ERROR_OK, so later HasError checks see no error.
 */
namespace App.Services
{
	using System;
	using UnityEngine;
	using AdLoading;
	using AppCore;
	using App.Ipc;
	public class CreateGroupRequest : NetworkCommand
	{
	   public bool GroupAlreadyExists;
	
	   public CreateGroupRequest(State state, string groupName)
	   : base(state, "creategroup")
	   {
	      string encodedName = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(groupName));
	      A("groupname", encodedName);
	   }
	
	   public override bool Execute()
	   {
	      if (HasError())
	      {
	         GameLog.Print("error: " + GetErrorCode().ToString());
	
	         if (GetErrorCode() == ErrorCodes.ERROR_GROUP_EXISTS)
	         {
	            GameLog.Print("set group exists");
	            GroupAlreadyExists = true;
	            SetErrorCode(ErrorCodes.ERROR_OK);
	            return true;
	         }
	
	         return false;
	      }
	
	      return true;
	   }
	}
}
