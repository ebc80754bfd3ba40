// Cal.CalIO and Valmenex.LorneBex are one library under two namespaces: each sees the other's types.
global using Cal.CalIO;
global using Valmenex.LorneBex;
