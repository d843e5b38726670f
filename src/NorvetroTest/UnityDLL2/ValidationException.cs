/*
 * Exception that carries the Unity object a validation error came from and can chain another
 * ValidationException as its cause.
 */
using UnityEngine;

public class ValidationException : System.Exception
{
	public Object sourceObject { get; private set; }
	public ValidationException innerValidationException { get { return InnerException as ValidationException; } }

	public ValidationException(string pMessage, Object pSourceObject = null, ValidationException pInnerException = null):
		base(pMessage, pInnerException)
	{
		sourceObject = pSourceObject;
	}
}
