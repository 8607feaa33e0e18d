// The Visual Studio stand-in: the file code model, read from the file's C# syntax by Roslyn.
namespace DevEnv
{
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using EnvDTE;
	using Microsoft.CodeAnalysis;
	using Microsoft.CodeAnalysis.CSharp;
	using Microsoft.CodeAnalysis.CSharp.Syntax;

	public class Element
	{
		private MemberDeclarationSyntax node;
		private string name;
		private vsCMElement kind;
		private Element parent;

		private Element(MemberDeclarationSyntax node, string name, vsCMElement kind, Element parent)
		{
			this.node = node;
			this.name = name;
			this.kind = kind;
			this.parent = parent;
		}

		public static Collection Read(string file)
		{
			return members(((CompilationUnitSyntax)CSharpSyntaxTree.ParseText(File.ReadAllText(file)).GetRoot()).Members, null);
		}

		private static readonly Dictionary<SyntaxKind, vsCMElement> kinds = new Dictionary<SyntaxKind, vsCMElement>
		{
			{ SyntaxKind.NamespaceDeclaration, vsCMElement.vsCMElementNamespace },
			{ SyntaxKind.FileScopedNamespaceDeclaration, vsCMElement.vsCMElementNamespace },
			{ SyntaxKind.ClassDeclaration, vsCMElement.vsCMElementClass },
			{ SyntaxKind.InterfaceDeclaration, vsCMElement.vsCMElementInterface },
			{ SyntaxKind.StructDeclaration, vsCMElement.vsCMElementStruct },
			{ SyntaxKind.EnumDeclaration, vsCMElement.vsCMElementEnum },
			{ SyntaxKind.DelegateDeclaration, vsCMElement.vsCMElementDelegate },
			{ SyntaxKind.MethodDeclaration, vsCMElement.vsCMElementFunction },
			{ SyntaxKind.ConstructorDeclaration, vsCMElement.vsCMElementFunction },
			{ SyntaxKind.DestructorDeclaration, vsCMElement.vsCMElementFunction },
			{ SyntaxKind.OperatorDeclaration, vsCMElement.vsCMElementFunction },
			{ SyntaxKind.ConversionOperatorDeclaration, vsCMElement.vsCMElementFunction },
			{ SyntaxKind.PropertyDeclaration, vsCMElement.vsCMElementProperty },
			{ SyntaxKind.IndexerDeclaration, vsCMElement.vsCMElementProperty },
			{ SyntaxKind.EventDeclaration, vsCMElement.vsCMElementEvent },
		};

		// The elements declared in nodes; fields and using directives stay out.
		private static Collection members(SyntaxList<MemberDeclarationSyntax> nodes, Element parent)
		{
			// Visual Studio's C# code model also lists fields as variables and using directives as
			// import statements; this stub leaves both out.
			Collection result = new Collection(typeof(CodeElement));
			foreach (MemberDeclarationSyntax node in nodes)
			{
				if (node is EventFieldDeclarationSyntax)
				{
					foreach (VariableDeclaratorSyntax variable in ((EventFieldDeclarationSyntax)node).Declaration.Variables)
						result.List.Add(new Element(node, variable.Identifier.Text, vsCMElement.vsCMElementEvent, parent));
				}
				else if (kinds.ContainsKey(node.Kind()))
					result.List.Add(new Element(node, nameOf(node), kinds[node.Kind()], parent));
			}
			return result;
		}

		private static string nameOf(MemberDeclarationSyntax node)
		{
			switch (node)
			{
				case BaseNamespaceDeclarationSyntax namespaceNode: return namespaceNode.Name.ToString();
				case BaseTypeDeclarationSyntax type: return type.Identifier.Text;
				case DelegateDeclarationSyntax delegateNode: return delegateNode.Identifier.Text;
				case MethodDeclarationSyntax method: return method.Identifier.Text;
				case ConstructorDeclarationSyntax constructor: return constructor.Identifier.Text;
				case DestructorDeclarationSyntax destructor: return "~" + destructor.Identifier.Text;
				case OperatorDeclarationSyntax operatorNode: return "operator " + operatorNode.OperatorToken.Text;
				case ConversionOperatorDeclarationSyntax conversion: return "operator " + conversion.Type;
				case PropertyDeclarationSyntax property: return property.Identifier.Text;
				case EventDeclarationSyntax eventNode: return eventNode.Identifier.Text;
				default: return "this";
			}
		}

		public vsCMElement Kind { get { return this.kind; } }
		public string Name { get { return this.name; } }
		public string FullName { get { return (this.parent != null) ? this.parent.FullName + "." + this.name : this.name; } }
		/// <summary>
		/// The point carries only the line, numbered from 1; a real TextPoint also gives the column
		/// and offset, which this stub does not have.
		/// </summary>
		public Point StartPoint { get { return new Point(this.node.GetLocation().GetLineSpan().StartLinePosition.Line + 1); } }

		public Collection Members
		{
			get
			{
				if (this.node is BaseNamespaceDeclarationSyntax)
					return members(((BaseNamespaceDeclarationSyntax)this.node).Members, this);
				return members(((TypeDeclarationSyntax)this.node).Members, this);
			}
		}

		public vsCMAccess Access
		{
			get
			{
				SyntaxTokenList modifiers = this.node.Modifiers;
				if (modifiers.Any(SyntaxKind.PublicKeyword))
					return vsCMAccess.vsCMAccessPublic;
				if (modifiers.Any(SyntaxKind.ProtectedKeyword))
					return modifiers.Any(SyntaxKind.InternalKeyword) ? vsCMAccess.vsCMAccessProjectOrProtected : vsCMAccess.vsCMAccessProtected;
				if (modifiers.Any(SyntaxKind.InternalKeyword))
					return vsCMAccess.vsCMAccessProject;
				if (modifiers.Any(SyntaxKind.PrivateKeyword))
					return vsCMAccess.vsCMAccessPrivate;
				return vsCMAccess.vsCMAccessDefault;
			}
		}

		public string get_Prototype(int flags)
		{
			string text = this.name;
			if ((flags & (int)vsCMPrototype.vsCMPrototypeFullname) != 0)
				text = this.FullName;
			else if ((flags & (int)vsCMPrototype.vsCMPrototypeClassName) != 0 && this.parent != null && this.parent.kind != vsCMElement.vsCMElementNamespace)
				text = this.parent.name + "." + this.name;

			TypeSyntax type = (this.node is MethodDeclarationSyntax) ? ((MethodDeclarationSyntax)this.node).ReturnType
				: (this.node is BasePropertyDeclarationSyntax) ? ((BasePropertyDeclarationSyntax)this.node).Type
				: (this.node is DelegateDeclarationSyntax) ? ((DelegateDeclarationSyntax)this.node).ReturnType
				: (this.node is OperatorDeclarationSyntax) ? ((OperatorDeclarationSyntax)this.node).ReturnType
				: (this.node is ConversionOperatorDeclarationSyntax) ? ((ConversionOperatorDeclarationSyntax)this.node).Type
				: (this.node is EventFieldDeclarationSyntax) ? ((EventFieldDeclarationSyntax)this.node).Declaration.Type
				: null;
			if ((flags & (int)vsCMPrototype.vsCMPrototypeType) != 0 && type != null)
				text = type + " " + text;

			BaseParameterListSyntax parameters = (this.node is BaseMethodDeclarationSyntax) ? ((BaseMethodDeclarationSyntax)this.node).ParameterList
				: (this.node is DelegateDeclarationSyntax) ? ((DelegateDeclarationSyntax)this.node).ParameterList
				: (BaseParameterListSyntax)(this.node as IndexerDeclarationSyntax)?.ParameterList;
			int parts = (int)(vsCMPrototype.vsCMPrototypeParamTypes | vsCMPrototype.vsCMPrototypeParamNames | vsCMPrototype.vsCMPrototypeParamDefaultValues);
			if ((flags & parts) != 0 && parameters != null)
				text += "(" + string.Join(", ", parameters.Parameters.Select(p => parameter(p, flags))) + ")";
			return text;
		}

		private static string parameter(ParameterSyntax parameter, int flags)
		{
			string text = ((flags & (int)vsCMPrototype.vsCMPrototypeParamTypes) != 0) ? parameter.Type + " " : "";
			if ((flags & (int)vsCMPrototype.vsCMPrototypeParamNames) != 0)
				text += parameter.Identifier.Text;
			if ((flags & (int)vsCMPrototype.vsCMPrototypeParamDefaultValues) != 0 && parameter.Default != null)
				text += " = " + parameter.Default.Value;
			return text.Trim();
		}
	}
}
