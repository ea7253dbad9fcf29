/*
 * Converts HeliPosition and HeliControl to and from protobuf-net bytes. Null arguments throw
 * ArgumentNullException, but any exception during encoding or decoding is swallowed and null is
 * returned, so callers must check the result.
 */
using System;
using System.IO;
using CombatHelicopters.Common;
using JetBrains.Annotations;
using ProtoBuf;

namespace CombatHelicopters.Server
{
	public class PhotonSerializer
	{
		public static byte[] EncodePosition([NotNull] HeliPosition pos)
		{
			if (pos == null) { throw new ArgumentNullException(nameof(pos)); }
			
			byte[] data;
			try
			{
				MemoryStream stream = new MemoryStream();
				Serializer.Serialize(stream, pos);
				data = stream.ToArray();
			}
			catch (Exception)
			{
				return null;
			}
			return data;
		}

		public static byte[] EncodeControl([NotNull] HeliControl control)
		{
			if (control == null) { throw new ArgumentNullException(nameof(control)); }
			
			byte[] data;
			try
			{
				// CodeControls runs before serializing and DecodeControls runs after
				// deserializing, so both directions pass through the control's own coding step.
				control.CodeControls();
				MemoryStream stream = new MemoryStream();
				Serializer.Serialize(stream, control);
				data = stream.ToArray();
			}
			catch (Exception)
			{
				return null;
			}
			return data;
		}

		public static HeliPosition DecodePosition([NotNull] byte[] source)
		{
			if (source == null) { throw new ArgumentNullException(nameof(source)); }

			HeliPosition result;
			try
			{
				// Bytes that protobuf-net cannot read give null rather than an exception.
				result = Serializer.Deserialize<HeliPosition>(new MemoryStream(source));
			}
			catch (Exception) {
				return null;
			}
			return result;
		}

		public static HeliControl DecodeControl([NotNull] byte[] source)
		{
			if (source == null) { throw new ArgumentNullException(nameof(source)); }
			
			HeliControl result;
			try
			{
				result = Serializer.Deserialize<HeliControl>(new MemoryStream(source));
				result.DecodeControls();
			}
			catch (Exception)
			{
				return null;
			}
			return result;
		}
	}
}
