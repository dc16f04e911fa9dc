' Totals the orders of the input document.
Function LineTotal(order)
    LineTotal = order(1) * order(2)
End Function

Dim order, total
WScript.Echo "Orders for ", Customer
total = 0
For Each order In Orders
    total = total + LineTotal(order)
Next
WScript.Echo "First order: ", Orders(0)(0), ", orders: ", Orders.Count
Events.Raise "OrdersTotalled", Customer, total
Logic = Region & ": " & total
